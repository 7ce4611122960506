/*
 * Checks the layouts and conversions that the console jobs rest on. The first test reads a packed
 * logo's block count, data length and block offsets straight from its bytes. The second turns
 * pixels into 16-bit and 32-bit bytes and back. The third runs a copy of LogoBuilder.exe from its
 * own folder to see how sizes.txt lines are read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace LogoBuilder.Tests
{
    /// <summary>
    /// The rules the console jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void PackedLogo_OffsetsAndLengthsCoverEachBlockBackToBack()
        {
            byte[] logo = File.ReadAllBytes(TestFiles.PackedLogo());
            // Reads a little-endian 32-bit integer at any byte offset of the logo.
            Func<int, int> at = offset => BitConverter.ToInt32(logo, offset);
            // After the 512-byte header come the block count at 512, the data length at 516, and
            // then one offset per block from 520.
            int count = at(512);
            int dataLen = at(516);
            Assert.Equal(3, count);
            Assert.Equal(logo.Length - 512, dataLen);
            Assert.Equal(dataLen, at(4));
            int[] offsets = Enumerable.Range(0, count).Select(i => at(520 + 4 * i)).ToArray();
            // Offsets count from byte 512, and the first block follows the count, the length and
            // three offsets: 8 + 4 x 3 = 20.
            Assert.Equal(8 + 4 * count, offsets[0]);

            // Each block runs up to the next offset, the last one up to the data length.
            int[] ends = offsets.Skip(1).Concat(new[] { dataLen }).ToArray();
            // Each block is stored zlib-compressed; the binary block inflates back to the 768
            // bytes that were written.
            byte[] first = Ionic.Zlib.ZlibStream.UncompressBuffer(logo.Skip(512 + offsets[0]).Take(ends[0] - offsets[0]).ToArray());
            Assert.Equal(TestFiles.BinaryBlock, first);
            byte[] last = Ionic.Zlib.ZlibStream.UncompressBuffer(logo.Skip(512 + offsets[2]).Take(ends[2] - offsets[2]).ToArray());
            // The last picture inflates to raw 16-bit pixels: 540 x 960 x 2 bytes.
            Assert.Equal(540 * 960 * 2, last.Length);
        }

        [Fact]
        public void Colours_16BitRoundTripScalesChannelsDownAnd32BitKeepsThem()
        {
            using (var bitmap = new Bitmap(4, 1))
            {
                bitmap.SetPixel(0, 0, Color.White);
                bitmap.SetPixel(1, 0, Color.FromArgb(255, 0, 0));
                bitmap.SetPixel(2, 0, Color.FromArgb(0, 255, 0));
                // Channels 8, 4 and 8 are exactly one step each of RGB565's 5, 6 and 5 bits,
                // giving 0x0821, stored as 21 08.
                bitmap.SetPixel(3, 0, Color.FromArgb(128, 8, 4, 8));
                byte[] sixteen = LogoProject.ImageToArray((Image)bitmap.Clone(), 2);
                byte[] thirtyTwo = LogoProject.ImageToArray((Image)bitmap.Clone(), 4);
                Func<byte[], int, Bitmap> decode = (data, depth) =>
                    LogoProject.StreamToImage(new BinaryReader(new MemoryStream(data)), new LogoSize(4, 1, depth));

                // Alpha is dropped, and a full channel comes back as 248 or 252.
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0, 0xF8, 0xE0, 0x07, 0x21, 0x08 }, sixteen);
                Bitmap back = decode(sixteen, 2);
                // White 0xFFFF decodes by shifting back without filling the low bits: 31 << 3 =
                // 248 and 63 << 2 = 252.
                Assert.Equal(Color.FromArgb(248, 252, 248), back.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(248, 0, 0), back.GetPixel(1, 0));
                Assert.Equal(Color.FromArgb(0, 252, 0), back.GetPixel(2, 0));
                Assert.Equal(Color.FromArgb(8, 4, 8), back.GetPixel(3, 0));

                // At 32 bits all four channels, alpha 128 included, come back unchanged.
                Bitmap exact = decode(thirtyTwo, 4);
                for (int x = 0; x < 4; x++)
                    Assert.Equal(bitmap.GetPixel(x, 0), exact.GetPixel(x, 0));
            }
        }

        [Fact]
        public void SizesTxt_ParsesWidthHeightAndDepthAndSkipsWhatItCannotRead()
        {
            // A copy of the program with a sizes.txt of its own.
            string dir = TestFiles.NewDir();
            // Only the DLLs and the LogoBuilder.exe files are copied, so the run reads this
            // folder's sizes.txt.
            foreach (string file in Directory.GetFiles(TestFiles.BinDir, "*.dll").Concat(Directory.GetFiles(TestFiles.BinDir, "LogoBuilder.exe*")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // Lengths: 6x5 and 5x6x2 are both 60 bytes; 3x4x4 is 48; 7x3x3 would be 63. The last
            // four lines have no width and height to read.
            File.WriteAllLines(Path.Combine(dir, "sizes.txt"), new[] {
                "6x5", "5x6x2", " 3 x 4 x 4 ", "7x3x3", "abc", "9", "", "x8x" });
            Func<int, Size> bl2img = length =>
            {
                string bootLogo = Path.Combine(dir, "boot_logo" + length);
                File.WriteAllBytes(bootLogo, Enumerable.Repeat((byte)0xFF, length).ToArray());
                var result = TestFiles.RunIn(dir, "LogoBuilder.exe", "-unpack", bootLogo, bootLogo + ".png");
                // A failed run gives Size.Empty, which the 63-byte case expects.
                if (result.Item1 != 0)
                    return Size.Empty;
                using (var picture = new Bitmap(bootLogo + ".png"))
                    return picture.Size;
            };

            // No depth means 2; of two sizes of one length the first stays; depth 3 is read as 2.
            Assert.Equal(new Size(6, 5), bl2img(60));
            // The spaces around the numbers are trimmed: 3 x 4 x 4 = 48.
            Assert.Equal(new Size(3, 4), bl2img(48));
            // 7x3 at depth 2 is 42 bytes.
            Assert.Equal(new Size(7, 3), bl2img(42));
            // 63 = 7 x 3 x 3 matches no size, since depth 3 was not kept.
            Assert.Equal(Size.Empty, bl2img(63));
        }
    }
}
