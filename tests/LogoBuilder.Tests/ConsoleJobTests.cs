/*
 * Runs logo.exe and LogoBuilder.exe as child processes and checks their exit codes, their printed
 * text and the files they write. Most tests get their input by packing the project that TestFiles
 * writes: a 512-byte header, one 768-byte binary block and two pictures. Unpacking and repacking
 * can then be compared byte for byte. Each error case checks its own exit code and message.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace LogoBuilder.Tests
{
    /// <summary>
    /// The console jobs, run through logo.exe and LogoBuilder.exe as a user runs them.
    /// </summary>
    public class ConsoleJobTests
    {
        [Fact]
        public void Logo_WithFewerThanThreeArguments_PrintsHelp()
        {
            // Two arguments after the job name are too few: help is printed, and the exit code is
            // still 0.
            var result = TestFiles.Run("logo.exe", "unpack", "logo.bin");
            Assert.Equal(0, result.Item1);
            Assert.Contains("logo unpack|pack|bl2img|img2bl path1 path2", result.Item2);
        }

        [Fact]
        public void Unpack_WritesHeaderProjectPicturesAndBinaryBlocks()
        {
            string source = TestFiles.WriteProject();
            string logo = Path.Combine(TestFiles.NewDir(), "logo.bin");
            // Pack first, so the logo being unpacked has known contents.
            Assert.Equal(0, TestFiles.Run("logo.exe", "pack", source, logo).Item1);
            string dir = TestFiles.NewDir();

            var result = TestFiles.Run("logo.exe", "unpack", logo, dir);

            Assert.Equal(0, result.Item1);
            Assert.Contains("Succesful!", result.Item2);
            // The header is kept, but for bytes 4..7, which Pack set to the data length.
            byte[] header = File.ReadAllBytes(Path.Combine(source, "header.bin"));
            // Patch the expected header the same way: the logo's length less its 512 header bytes,
            // written little-endian at offset 4.
            BitConverter.GetBytes((int)new FileInfo(logo).Length - 512).CopyTo(header, 4);
            Assert.Equal(header, File.ReadAllBytes(Path.Combine(dir, "header.bin")));
            // Unpack rebuilds project.txt with the same lines, names and sizes as the source.
            Assert.Equal(File.ReadAllLines(Path.Combine(source, "project.txt")), File.ReadAllLines(Path.Combine(dir, "project.txt")));
            // 768 bytes is no length in sizes.txt, so that block stays binary.
            Assert.Equal(TestFiles.BinaryBlock, File.ReadAllBytes(Path.Combine(dir, "block1.dat")));
            // Pictures are compared by sampled pixels, not file bytes, so a different PNG encoding
            // of the same colours still matches.
            TestFiles.AssertSamePicture(Path.Combine(source, "img2.png"), Path.Combine(dir, "img2.png"));
            TestFiles.AssertSamePicture(Path.Combine(source, "img3.png"), Path.Combine(dir, "img3.png"));
        }

        [Fact]
        public void Pack_OfAnUnpackedProject_GivesTheSameLogo()
        {
            string logo = TestFiles.PackedLogo();
            string dir = TestFiles.NewDir();
            Assert.Equal(0, TestFiles.Run("logo.exe", "unpack", logo, dir).Item1);
            string repacked = Path.Combine(TestFiles.NewDir(), "new.bin");

            var result = TestFiles.Run("logo.exe", "pack", dir, repacked);

            Assert.Equal(0, result.Item1);
            // The repacked file must equal the first one byte for byte, header and block data
            // included.
            Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(repacked));
        }

        [Fact]
        public void Img2bl_WritesTheRaw16BitPixels()
        {
            string dir = TestFiles.NewDir();
            string picture = Path.Combine(dir, "red.png");
            // A 3x2 picture: five red pixels, and one blue pixel at the bottom right, which is the
            // last pixel in row order.
            using (var bitmap = new Bitmap(3, 2))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Red);
                bitmap.SetPixel(2, 1, Color.FromArgb(0, 0, 255));
                bitmap.Save(picture);
            }
            string bootLogo = Path.Combine(dir, "boot_logo");

            // The output has no header, only 3 x 2 pixels x 2 bytes = 12 bytes. Red 255 becomes
            // 0xF800, stored low byte first as 00 F8; blue becomes 0x001F, stored as 1F 00.
            Assert.Equal(0, TestFiles.Run("logo.exe", "img2bl", picture, bootLogo).Item1);

            // RGB565, little-endian: red in the top 5 bits, blue in the low 5.
            Assert.Equal(new byte[] { 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0x1F, 0 }, File.ReadAllBytes(bootLogo));
        }

        [Fact]
        public void Bl2img_OfABootLogoOfAKnownLength_GivesThePictureBack()
        {
            string dir = TestFiles.NewDir();
            string picture = Path.Combine(dir, "picture.png");
            // 480 x 854 x 2 = 819,840 bytes, a length the program must recognise, since a boot
            // logo holds only pixels and no size.
            using (Bitmap bitmap = TestFiles.Picture(480, 854))
                bitmap.Save(picture);
            string bootLogo = Path.Combine(dir, "boot_logo");
            Assert.Equal(0, TestFiles.Run("logo.exe", "img2bl", picture, bootLogo).Item1);
            string back = Path.Combine(dir, "back.png");

            var result = TestFiles.Run("logo.exe", "bl2img", bootLogo, back);

            Assert.Equal(0, result.Item1);
            Assert.Contains("Succesful!", result.Item2);
            // Colours from TestFiles.Picture are multiples of 8, 4 and 8, so the 16-bit round trip
            // returns them exactly.
            TestFiles.AssertSamePicture(picture, back);
        }

        [Fact]
        public void WrongInput_EndsWithLogosMessageAndCode()
        {
            string dir = TestFiles.NewDir();
            // An unknown job name fails with exit code 1.
            var unknown = TestFiles.Run("logo.exe", "explode", "a", "b");
            Assert.Equal(1, unknown.Item1);
            Assert.Contains("Unknown arguments collection", unknown.Item2);

            // The data length after the header says more than the file holds.
            byte[] logo = File.ReadAllBytes(TestFiles.PackedLogo());
            // Offset 516 holds the data length, after the header and the 4-byte block count.
            // Writing the whole file's length there claims 512 bytes more than follow the header.
            BitConverter.GetBytes(logo.Length).CopyTo(logo, 516);
            string broken = Path.Combine(dir, "broken.bin");
            File.WriteAllBytes(broken, logo);
            var brokenResult = TestFiles.Run("logo.exe", "unpack", broken, TestFiles.NewDir());
            // A data length that overruns the file ends with exit code 3.
            Assert.Equal(3, brokenResult.Item1);
            Assert.Contains("Error in data length", brokenResult.Item2);

            // An empty folder has no pictures to pack: exit code 4.
            var nothing = TestFiles.Run("logo.exe", "pack", TestFiles.NewDir(), Path.Combine(dir, "empty.bin"));
            Assert.Equal(4, nothing.Item1);
            Assert.Contains("No images found", nothing.Item2);

            string odd = Path.Combine(dir, "boot_logo");
            // 1000 bytes is no length the size list knows, so bl2img cannot pick a width and
            // height: exit code 7.
            File.WriteAllBytes(odd, new byte[1000]);
            var oddResult = TestFiles.Run("logo.exe", "bl2img", odd, Path.Combine(dir, "odd.png"));
            Assert.Equal(7, oddResult.Item1);
            Assert.Contains("Unknown image size", oddResult.Item2);
        }

        [Fact]
        public void LogoBuildersOwnSwitches_DoTheSameJobs()
        {
            string logo = TestFiles.PackedLogo();
            string dir = TestFiles.NewDir();
            // The -u and -p switches do the unpack and pack jobs and must give the original bytes
            // back.
            Assert.Equal(0, TestFiles.Run("LogoBuilder.exe", "-u", logo, dir).Item1);
            string repacked = Path.Combine(TestFiles.NewDir(), "logo.bin");
            Assert.Equal(0, TestFiles.Run("LogoBuilder.exe", "-p", dir, repacked).Item1);
            Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(repacked));

            string bootLogo = Path.Combine(dir, "boot_logo");
            Assert.Equal(0, TestFiles.Run("LogoBuilder.exe", "-bootlogo", Path.Combine(dir, "img3.png"), bootLogo).Item1);
            // -bootlogo writes raw 16-bit pixels: 540 x 960 x 2 = 1,036,800 bytes.
            Assert.Equal(540 * 960 * 2, new FileInfo(bootLogo).Length);
            string back = Path.Combine(dir, "back.png");
            // -unpack of a boot logo turns it back into a picture, as bl2img does.
            Assert.Equal(0, TestFiles.Run("LogoBuilder.exe", "-unpack", bootLogo, back).Item1);
            TestFiles.AssertSamePicture(Path.Combine(dir, "img3.png"), back);
        }
    }
}
