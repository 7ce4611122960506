/*
 * Drives the window's classes inside the test process. It covers the preview's size check, the
 * size dialog's first guess at a depth, resizing a project picture, and the main form reopening
 * and packing its saved project. LogoProject keeps static state, so the resize test calls
 * InitHeadless before it opens a project. The form test calls InitHeadless in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using LogoBuilder.Properties;
using Xunit;

namespace LogoBuilder.Tests
{
    /// <summary>
    /// The window's jobs that code can drive without a person (they need an X display).
    /// </summary>
    public class WindowJobTests
    {
        static void InitHeadless()
        {
            // Gives LogoProject the form resources from the program's own assembly, with the
            // second argument left null.
            LogoProject.Init(new ResourceManager("LogoBuilder.Res.Form", typeof(LogoProject).Assembly), null);
        }

        [Fact]
        public void Preview_LoadAndCheckImg_FitsOnlyAnExistingPictureOfTheBlocksSize()
        {
            string picture = Path.Combine(TestFiles.WriteProject(), "img2.png");
            // One file, three checks: a fit, width and height swapped, and the file gone.
            using (var preview = new ImagePreviewControl(new LogoSize(480, 854, 2), picture))
            {
                Assert.True(preview.LoadAndCheckImg());
                preview.DefaultImageSize = new LogoSize(854, 480, 2);
                // 854x480 against the 480x854 file has the same pixel count but the wrong shape,
                // so it doesn't fit.
                Assert.False(preview.LoadAndCheckImg());
                // The preview doesn't hold the file.
                File.Delete(picture);
                preview.DefaultImageSize = new LogoSize(480, 854, 2);
                // The size is right again, but the file no longer exists, so the check fails.
                Assert.False(preview.LoadAndCheckImg());
            }
        }

        [Fact]
        public void SizeDialog_SetBuffer_StartsAt32BitOnlyForDataThatCanBe32Bit()
        {
            using (var dialog = new SizeDialog())
            {
                // 240 bytes of 0xFF, read at 32 bits, are 60 opaque pixels.
                byte[] opaque = Enumerable.Repeat((byte)0xFF, 4 * 60).ToArray();
                // With LogoSize.Empty the dialog takes the depth from the data and the area from
                // the length: 240 / 4 = 60.
                dialog.SetBuffer(opaque, LogoSize.Empty);
                Assert.Equal(4, dialog.SelectedSize.ColorDepth);
                Assert.Equal(60, dialog.SelectedSize.Area);

                // Alpha 0 can't be a 32-bit boot picture.
                dialog.SetBuffer(new byte[4 * 60], LogoSize.Empty);
                // All-zero data fails the 32-bit test, so the depth is 2: 240 / 2 = 120 pixels.
                Assert.Equal(2, dialog.SelectedSize.ColorDepth);
                Assert.Equal(120, dialog.SelectedSize.Area);

                dialog.SetBuffer(opaque, new LogoSize(12, 10, 2));
                // A non-empty size passed in is kept as it is, depth included.
                Assert.Equal(new LogoSize(12, 10, 2), dialog.SelectedSize);
            }
        }

        [Fact]
        public void ChangeImageSize_RewritesThePictureItsProjectLineAndTheKnownSize()
        {
            InitHeadless();
            string dir = TestFiles.WriteProject();
            // Index 1 below is the second project line, img2.png.
            Assert.True(LogoProject.OpenProject(dir));

            LogoProject.ChangeImageSize(1, new LogoSize(854, 480, 2));

            using (var picture = new Bitmap(Path.Combine(dir, "img2.png")))
                Assert.Equal(new Size(854, 480), picture.Size);
            // The project line takes the new width and height.
            Assert.Equal("image:img2.png 854 480 2", File.ReadAllLines(Path.Combine(dir, "project.txt"))[1]);
            string bootLogo = Path.Combine(dir, "boot_logo");
            // A boot logo of 854 x 480 x 2 bytes now maps to 854x480, so the new size was added to
            // the known sizes.
            File.WriteAllBytes(bootLogo, new byte[854 * 480 * 2]);
            using (Image image = LogoProject.BootLogoToImage(bootLogo))
                Assert.Equal(new Size(854, 480), image.Size);
        }

        [Fact]
        public void MainForm_ReopensTheLastProjectAndPacksItOnEveryClick()
        {
            string dir = TestFiles.WriteProject();
            // Setting LastProjectPath makes the form open this folder when it is shown.
            Settings.Default.LastProjectPath = dir;
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    // Pumps messages up to 100 times, until the form has opened the project.
                    for (int i = 0; i < 100 && LogoProject.ProjectPath != dir; i++)
                        Application.DoEvents();
                    // Two controls, one for each of the project's two pictures.
                    Assert.Equal(2, form.Controls.Find("flowLayoutPanel1", true)[0].Controls.Count);
                    var pack = (Button)form.Controls.Find("btnPack", true)[0];
                    Assert.True(pack.Enabled);

                    pack.PerformClick();
                    byte[] first = File.ReadAllBytes(Path.Combine(dir, "flash.pnf"));
                    using (Bitmap picture = TestFiles.Picture(540, 960))
                    {
                        // Mirroring keeps the size but changes the pixels, so the second pack must
                        // give different bytes.
                        picture.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        picture.Save(Path.Combine(dir, "img3.png"));
                    }
                    pack.PerformClick();

                    byte[] second = File.ReadAllBytes(Path.Combine(dir, "flash.pnf"));
                    // The second click packed again instead of reusing the first result.
                    Assert.NotEqual(first, second);
                    // flash.pnf holds the same bytes as logo.bin.
                    Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "logo.bin")), second);
                }
            }
            finally
            {
                // Resets LogoProject after the form has used it.
                InitHeadless();
            }
        }
    }
}
