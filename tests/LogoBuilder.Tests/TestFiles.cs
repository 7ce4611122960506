using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogoBuilder.Tests
{
    /// <summary>
    /// Folders, projects and pictures the tests write, and the programs run as a user runs them.
    /// </summary>
    static class TestFiles
    {
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs logo.exe or LogoBuilder.exe from the given folder; gives its exit code and output.
        /// </summary>
        public static Tuple<int, string> Run(string exe, params string[] args)
        {
            return RunIn(BinDir, exe, args);
        }

        public static Tuple<int, string> RunIn(string dir, string exe, params string[] args)
        {
            var info = new ProcessStartInfo(Path.Combine(dir, exe), string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output);
            }
        }

        /// <summary>
        /// A picture whose colours survive the 16-bit round trip (RGB565 scaled by 8, 4 and 8).
        /// </summary>
        public static Bitmap Picture(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(x % 32 * 8, y % 64 * 4, (x + y) % 32 * 8));
            return bitmap;
        }

        /// <summary>
        /// A project of one binary block of a length sizes.txt doesn't know and two pictures of
        /// lengths it knows.
        /// </summary>
        public static string WriteProject()
        {
            string dir = NewDir();
            File.WriteAllBytes(Path.Combine(dir, "header.bin"), Enumerable.Repeat((byte)0x11, 512).ToArray());
            File.WriteAllBytes(Path.Combine(dir, "block1.dat"), BinaryBlock);
            using (Bitmap picture = Picture(480, 854))
                picture.Save(Path.Combine(dir, "img2.png"));
            using (Bitmap picture = Picture(540, 960))
                picture.Save(Path.Combine(dir, "img3.png"));
            File.WriteAllLines(Path.Combine(dir, "project.txt"),
                new[] { "binary:block1.dat", "image:img2.png 480 854 2", "image:img3.png 540 960 2" });
            return dir;
        }

        public static readonly byte[] BinaryBlock = Enumerable.Range(0, 768).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// A logo.bin made by packing a project the test wrote.
        /// </summary>
        public static string PackedLogo()
        {
            string logo = Path.Combine(NewDir(), "logo.bin");
            Assert.Equal(0, Run("logo.exe", "pack", WriteProject(), logo).Item1);
            return logo;
        }

        public static void AssertSamePicture(string expected, string actual)
        {
            using (var a = new Bitmap(expected))
            using (var b = new Bitmap(actual))
            {
                Assert.Equal(a.Size, b.Size);
                for (int y = 0; y < a.Height; y += 7)
                    for (int x = 0; x < a.Width; x += 5)
                        Assert.Equal(a.GetPixel(x, y), b.GetPixel(x, y));
            }
        }
    }
}
