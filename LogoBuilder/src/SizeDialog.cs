/*
 * Lets the user choose how a raw byte buffer is laid out as an image. A combo box picks bytes per
 * pixel, a slider picks one of the exact width-by-height factorizations of the pixel count, and a
 * picture box previews the result. SetBuffer has to run before the slider or combo box is used,
 * because it stores the buffer and builds the size list that SelectedSize indexes by slider
 * position. Changing the depth saves it to user settings, rebuilds the list and jumps to the size
 * nearest the previous one. ColorDepthItem pairs a display title with its byte count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Generated;
using LogoBuilder.Properties;

namespace LogoBuilder
{
    public sealed class SizeDialog : Form
    {
        /// <summary>
        /// Widths and heights must stay below this value.
        /// </summary>
        public const int MaxSize = 6000;
        /// <summary>
        /// The raw pixel bytes handed in by SetBuffer; previews are decoded from this array on each
        /// slider change.
        /// </summary>
        private byte[] buf;
        /// <summary>
        /// Factorizations of the pixel count in ascending width; the slider value is an index into
        /// this list, so the two must be rebuilt together.
        /// </summary>
        private List<LogoSize> sizes;
        private IContainer components;
        private Button btnCancel;
        private Button btnOk;
        private ComboBox cbColorDepths;
        private PictureBox pictureBox1;
        private TrackBar tbSize;
        private Label lblSize;

        public SizeDialog()
        {
            this.InitializeComponent();
            this.InitColorDepths();
        }

        /// <summary>
        /// Replaces the designer's plain string items with ColorDepthItem values, which the
        /// ColorDepth getter casts to. The change handler is detached while this runs because it
        /// reads SelectedSize, and the size list does not exist yet during construction.
        /// </summary>
        private void InitColorDepths()
        {
            this.cbColorDepths.SelectedIndexChanged -= new EventHandler(this.cbColorDepths_SelectedIndexChanged);
            try
            {
                this.cbColorDepths.Items.Clear();
                this.cbColorDepths.Items.Add(new ColorDepthItem("16-bit (RGB565)", 2));
                this.cbColorDepths.Items.Add(new ColorDepthItem("32-bit (ARGB)", 4));
                this.cbColorDepths.SelectedItem = this.cbColorDepths.Items[Settings.Default.LastColorDepthIndex];
            }
            finally
            {
                this.cbColorDepths.SelectedIndexChanged += new EventHandler(this.cbColorDepths_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Bytes per pixel. A value with no matching item leaves the selection as it was.
        /// </summary>
        private int ColorDepth
        {
            get
            {
                return ((ColorDepthItem)this.cbColorDepths.SelectedItem).ColorDepth;
            }
            set
            {
                foreach (ColorDepthItem item in this.cbColorDepths.Items)
                {
                    if (item.ColorDepth == value)
                        this.cbColorDepths.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Picks a depth, builds the size list and selects a size. A size passed in keeps its own
        /// depth. Otherwise an odd half-length forces 16-bit and locks the box; for example, 10
        /// bytes gives 5, which is odd.
        /// </summary>
        public void SetBuffer(byte[] buffer, LogoSize selectedSize)
        {
            this.buf = buffer;
            // The handler is detached so that setting the depth here does not save the setting or
            // rebuild sizes before this method has done so itself.
            this.cbColorDepths.SelectedIndexChanged -= new EventHandler(this.cbColorDepths_SelectedIndexChanged);
            try
            {
                if (!selectedSize.IsEmpty)
                {
                    this.ColorDepth = selectedSize.ColorDepth;
                }
                else if (buffer.Length / 2 % 2 == 1)
                {
                    this.ColorDepth = 2;
                    this.cbColorDepths.Enabled = false;
                }
                else
                {
                    int colorDepth;
                    try
                    {
                        // This is a trial decode at 4 bytes per pixel with a near-square width. If
                        // the constructor throws, the depth falls back to 2; the image itself is
                        // discarded.
                        new LogoImage(buffer, 4, 0, 0, (int)Math.Round(Math.Sqrt(buffer.Length / 2)));
                        colorDepth = 4;
                    }
                    catch
                    {
                        colorDepth = 2;
                    }

                    this.ColorDepth = colorDepth;
                    this.cbColorDepths.Enabled = true;
                }

                // Sizes must be rebuilt after the depth is settled, since the pixel count depends
                // on it.
                this.InitSizes();
                if (selectedSize.IsEmpty)
                    this.FindNearestSize(Math.Pow(this.buf.Length / this.ColorDepth, 0.5625));
                else
                    this.SelectedSize = selectedSize;
            }
            finally
            {
                this.cbColorDepths.SelectedIndexChanged += new EventHandler(this.cbColorDepths_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Rebuilds the list for the current depth and resets the slider range to match; pixelCount
        /// uses integer division, so trailing bytes are ignored.
        /// </summary>
        private void InitSizes()
        {
            this.sizes = new List<LogoSize>(100);
            int colorDepth = this.ColorDepth;
            int pixelCount = this.buf.Length / colorDepth;
            // Every divisor pair is listed in ascending width. For 12 pixels that is 1x12, 2x6,
            // 3x4, 4x3, 6x2 and 12x1.
            for (int width = 1; width <= pixelCount; ++width)
            {
                if (pixelCount % width == 0)
                {
                    int height = pixelCount / width;
                    // Pairs where either side reaches MaxSize are dropped, so a prime pixel count
                    // of 7000 leaves no entry at all.
                    if (width < MaxSize && height < MaxSize)
                        this.sizes.Add(new LogoSize(width, height, colorDepth));
                }
            }

            this.tbSize.Minimum = 0;
            this.tbSize.Maximum = this.sizes.Count - 1;
        }

        /// <summary>
        /// A target of zero or less, as from an empty buffer, leaves the selection unchanged. On a
        /// tie the earlier entry wins, and if no difference is under 100 the first entry is chosen.
        /// </summary>
        private void FindNearestSize(double nearestSize)
        {
            if (nearestSize <= 0.0)
                return;
            int nearestIndex = 0;
            // Starting at 100 means only a candidate within 100 of the target can replace index 0.
            double smallestDifference = 100.0;
            for (int index = 0; index < this.sizes.Count; ++index)
            {
                double area = this.sizes[index].Area;
                // Each entry is scored by its rounded Area divided by AspectRatio against the
                // rounded target, the same measure the depth handler passes in.
                double difference = Math.Abs(
                    Math.Round(area / this.sizes[index].AspectRatio) - Math.Round(nearestSize));
                if (difference < smallestDifference)
                {
                    smallestDifference = difference;
                    nearestIndex = index;
                }
            }

            this.SelectedSize = this.sizes[nearestIndex];
        }

        private void tbSize_ValueChanged(object sender, EventArgs e)
        {
            // ColorDepth counts bytes, so it is multiplied by 8 for bits.
            this.lblSize.Text = string.Format("Size: {0} ({1}:1) - {2} bits",
                                this.SelectedSize.Area,
                                this.SelectedSize.AspectRatio,
                                this.SelectedSize.ColorDepth * 8);
            // The old image is disposed only after the picture box holds the new one, so a
            // disposed image is never on screen.
            System.Drawing.Image old = this.pictureBox1.Image;
            this.pictureBox1.Image = new LogoImage(this.buf, this.SelectedSize);
            if (old != null)
                old.Dispose();
        }

        private void cbColorDepths_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A failure to save is ignored so the depth change still applies.
                Settings.Default.LastColorDepthIndex = this.cbColorDepths.SelectedIndex;
                // Writes the user-scoped values to the per-user settings store.
                Settings.Default.Save();
            }
            catch
            {
            }

            // The current size is read before InitSizes replaces the list, because SelectedSize
            // indexes the list by the slider position.
            double currentSize = this.SelectedSize.Area / this.SelectedSize.AspectRatio;
            this.InitSizes();
            this.FindNearestSize(currentSize);
        }

        public LogoSize SelectedSize
        {
            get
            {
                // Before SetBuffer builds the list, sizes is null and this read fails.
                return this.sizes[this.tbSize.Value];
            }
            set
            {
                // A size that is not in the list is ignored.
                int index = this.sizes.LastIndexOf(value);
                if (index < 0)
                    return;
                // Detached so that setting Value does not run the refresh a second time along with
                // the direct call below.
                this.tbSize.ValueChanged -= new EventHandler(this.tbSize_ValueChanged);
                try
                {
                    this.tbSize.Value = index;
                    // The handler is called directly so the label and preview refresh even when
                    // the slider value does not change.
                    tbSize_ValueChanged(tbSize, EventArgs.Empty);
                }
                finally
                {
                    this.tbSize.ValueChanged += new EventHandler(this.tbSize_ValueChanged);
                }
            }
        }

        /// <summary>
        /// The base handler runs first; the slider change then triggers the normal preview refresh.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event moves one step whatever its delta, clamped to the slider range.
            if (e.Delta > 0 && this.tbSize.Value < this.tbSize.Maximum)
                ++this.tbSize.Value;
            if (e.Delta >= 0 || this.tbSize.Value <= 0)
                return;
            --this.tbSize.Value;
        }

        protected override void Dispose(bool disposing)
        {
            // components holds designer-created resources; the last preview image held by
            // pictureBox1 is left to the control.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. LargeChange of 1 makes page keys step one size at a time. The two
        /// string items added here are later replaced by InitColorDepths.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(SizeDialog));
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.tbSize = new TrackBar();
            this.pictureBox1 = new PictureBox();
            this.lblSize = new Label();
            this.cbColorDepths = new ComboBox();
            ((ISupportInitialize)this.tbSize).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            manager.ApplyResources(this.btnCancel, StringResources.Get(0x530));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = StringResources.Get(0x530);
            this.btnCancel.UseVisualStyleBackColor = true;
            manager.ApplyResources(this.btnOk, StringResources.Get(0x543));
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Name = StringResources.Get(0x543);
            this.btnOk.UseVisualStyleBackColor = true;
            manager.ApplyResources(this.tbSize, StringResources.Get(0x54e));
            this.tbSize.LargeChange = 1;
            this.tbSize.Name = StringResources.Get(0x54e);
            this.tbSize.TabStop = false;
            this.tbSize.TickStyle = TickStyle.Both;
            this.tbSize.ValueChanged += new EventHandler(this.tbSize_ValueChanged);
            manager.ApplyResources(this.pictureBox1, StringResources.Get(0x10c));
            this.pictureBox1.Name = StringResources.Get(0x10c);
            this.pictureBox1.TabStop = false;
            manager.ApplyResources(this.lblSize, StringResources.Get(0x123));
            this.lblSize.Name = StringResources.Get(0x123);
            manager.ApplyResources(this.cbColorDepths, StringResources.Get(0x56b));
            this.cbColorDepths.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbColorDepths.FormattingEnabled = true;
            this.cbColorDepths.Items.AddRange(new object[] { manager.GetString(StringResources.Get(0x576)), manager.GetString(StringResources.Get(0x5a5)) });
            this.cbColorDepths.Name = StringResources.Get(0x56b);
            this.cbColorDepths.SelectedIndexChanged += new EventHandler(this.cbColorDepths_SelectedIndexChanged);
            this.AcceptButton = this.btnOk;
            manager.ApplyResources(this, StringResources.Get(0x5b6));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.cbColorDepths);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tbSize);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = StringResources.Get(0x5c1);
            this.SizeGripStyle = SizeGripStyle.Show;
            ((ISupportInitialize)this.tbSize).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// A combo box entry holding a title and a bytes-per-pixel value, which ColorDepth reads back
    /// through the selected item.
    /// </summary>
    internal sealed class ColorDepthItem
    {
        private readonly string title;
        private readonly int colorDepth;

        public ColorDepthItem(string title, int colorDepth)
        {
            this.title = title;
            this.colorDepth = colorDepth;
        }

        public int ColorDepth
        {
            get
            {
                return this.colorDepth;
            }
        }

        /// <summary>
        /// The combo box shows this text for the item.
        /// </summary>
        public override string ToString()
        {
            return this.title;
        }
    }
}
