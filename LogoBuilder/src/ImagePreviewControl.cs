using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LogoBuilder
{
    /// <summary>
    /// The preview of one picture block. It is marked when its file is missing or has another size
    /// than the block's; a double-click lets the user choose another size for the block.
    /// </summary>
    public sealed class ImagePreviewControl : UserControl
    {
        public readonly PictureBox pictureBox1;
        private readonly Label lblNotFound;
        private readonly string fileName;

        public event EventHandler<SizeEventHandlerArgs> DefaultImageSizeChanged;

        public ImagePreviewControl(LogoSize defaultImageSize, string fileName)
        {
            this.fileName = fileName;
            DefaultImageSize = defaultImageSize;
            Size = new Size(152, 270);
            Padding = new Padding(3);
            pictureBox1 = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            pictureBox1.DoubleClick += pictureBox1_DoubleClick;
            lblNotFound = new Label { Dock = DockStyle.Bottom, Text = "Image not found", Visible = false };
            Controls.Add(pictureBox1);
            Controls.Add(lblNotFound);
        }

        public LogoSize DefaultImageSize { get; set; }

        public bool ImageNotFoundVisible { get; set; }

        public string LogoSizeTxt
        {
            get { return string.Format("{0}x{1}", DefaultImageSize.Width, DefaultImageSize.Height); }
        }

        /// <summary>
        /// Shows the picture without locking its file; true only when the file exists and has the
        /// block's width and height.
        /// </summary>
        public bool LoadAndCheckImg()
        {
            Image old = pictureBox1.Image;
            pictureBox1.Image = null;
            bool exists = File.Exists(fileName);
            if (exists)
                pictureBox1.Image = LogoProject.ImageFromFile(fileName);
            if (old != null)
                old.Dispose();

            lblNotFound.Visible = ImageNotFoundVisible && !exists;
            bool fits = exists && pictureBox1.Image.Size == DefaultImageSize.Size;
            BackColor = fits ? SystemColors.Control : Color.Red;
            return fits;
        }

        private void pictureBox1_DoubleClick(object sender, EventArgs e)
        {
            Image image = LogoProject.ImageFromFile(fileName);
            LogoSize current = new LogoSize(image.Width, image.Height, DefaultImageSize.ColorDepth);
            using (SizeDialog dialog = new SizeDialog())
            {
                dialog.SetBuffer(LogoProject.ImageToArray(image, current.ColorDepth), current);
                if (dialog.ShowDialog(this) == DialogResult.OK && DefaultImageSizeChanged != null)
                    DefaultImageSizeChanged(this, new SizeEventHandlerArgs(dialog.SelectedSize));
            }
        }
    }
}
