namespace LogoBuilder
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btnPack;
        private System.Windows.Forms.OpenFileDialog ofdLogoBin;
        private System.Windows.Forms.Button btnOpenFolder;
        private SignControl sign;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnTips;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Button btnCreateBootLogo;
        private System.Windows.Forms.Button btnWeb;
        private System.Windows.Forms.OpenFileDialog ofdImage;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnOpenBootLogo;
        private System.Windows.Forms.OpenFileDialog ofdBootLogo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnPack = new System.Windows.Forms.Button();
            this.ofdLogoBin = new System.Windows.Forms.OpenFileDialog();
            this.btnOpenFolder = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnTips = new System.Windows.Forms.Button();
            this.btnCreateBootLogo = new System.Windows.Forms.Button();
            this.btnWeb = new System.Windows.Forms.Button();
            this.btnOpenBootLogo = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.ofdImage = new System.Windows.Forms.OpenFileDialog();
            this.ofdBootLogo = new System.Windows.Forms.OpenFileDialog();
            this.sign = new SignControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // btnPack
            // 
            resources.ApplyResources(this.btnPack, "btnPack");
            this.btnPack.Name = "btnPack";
            this.toolTip1.SetToolTip(this.btnPack, resources.GetString("btnPack.ToolTip"));
            this.btnPack.UseVisualStyleBackColor = true;
            this.btnPack.Click += new System.EventHandler(this.btnPack_Click);
            // 
            // ofdLogoBin
            // 
            this.ofdLogoBin.FileName = Res.FLASHBIN;
            resources.ApplyResources(this.ofdLogoBin, "ofdLogoBin");
            this.ofdLogoBin.RestoreDirectory = true;
            // 
            // btnOpenFolder
            // 
            resources.ApplyResources(this.btnOpenFolder, "btnOpenFolder");
            this.btnOpenFolder.Name = "btnOpenFolder";
            this.toolTip1.SetToolTip(this.btnOpenFolder, resources.GetString("btnOpenFolder.ToolTip"));
            this.btnOpenFolder.UseVisualStyleBackColor = true;
            this.btnOpenFolder.Click += new System.EventHandler(this.btnOpenFolder_Click);
            // 
            // btnCreate
            // 
            resources.ApplyResources(this.btnCreate, "btnCreate");
            this.btnCreate.Name = "btnCreate";
            this.toolTip1.SetToolTip(this.btnCreate, resources.GetString("btnCreate.ToolTip"));
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.Name = "btnOpen";
            this.toolTip1.SetToolTip(this.btnOpen, resources.GetString("btnOpen.ToolTip"));
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // btnTips
            // 
            resources.ApplyResources(this.btnTips, "btnTips");
            this.btnTips.Name = "btnTips";
            this.toolTip1.SetToolTip(this.btnTips, resources.GetString("btnTips.ToolTip"));
            this.btnTips.UseVisualStyleBackColor = true;
            this.btnTips.Click += new System.EventHandler(this.pbTips_Click);
            // 
            // btnCreateBootLogo
            // 
            resources.ApplyResources(this.btnCreateBootLogo, "btnCreateBootLogo");
            this.btnCreateBootLogo.Name = "btnCreateBootLogo";
            this.toolTip1.SetToolTip(this.btnCreateBootLogo, resources.GetString("btnCreateBootLogo.ToolTip"));
            this.btnCreateBootLogo.UseVisualStyleBackColor = true;
            this.btnCreateBootLogo.Click += new System.EventHandler(this.btnCreateBootLogo_Click);
            // 
            // btnWeb
            // 
            resources.ApplyResources(this.btnWeb, "btnWeb");
            this.btnWeb.Name = "btnWeb";
            this.toolTip1.SetToolTip(this.btnWeb, resources.GetString("btnWeb.ToolTip"));
            this.btnWeb.UseVisualStyleBackColor = true;
            this.btnWeb.Click += new System.EventHandler(this.btnWeb_Click);
            // 
            // btnOpenBootLogo
            // 
            resources.ApplyResources(this.btnOpenBootLogo, "btnOpenBootLogo");
            this.btnOpenBootLogo.Name = "btnOpenBootLogo";
            this.toolTip1.SetToolTip(this.btnOpenBootLogo, resources.GetString("btnOpenBootLogo.ToolTip"));
            this.btnOpenBootLogo.UseVisualStyleBackColor = true;
            this.btnOpenBootLogo.Click += new System.EventHandler(this.btnOpenBootLogo_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnOpenBootLogo);
            this.panel1.Controls.Add(this.btnCreateBootLogo);
            this.panel1.Controls.Add(this.btnWeb);
            this.panel1.Controls.Add(this.btnTips);
            this.panel1.Controls.Add(this.btnOpen);
            this.panel1.Controls.Add(this.sign);
            this.panel1.Controls.Add(this.btnCreate);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // ofdImage
            // 
            resources.ApplyResources(this.ofdImage, "ofdImage");
            this.ofdImage.RestoreDirectory = true;
            // 
            // ofdBootLogo
            // 
            resources.ApplyResources(this.ofdBootLogo, "ofdBootLogo");
            this.ofdBootLogo.RestoreDirectory = true;
            // 
            // sign
            // 
            resources.ApplyResources(this.sign, "sign");
            this.sign.Text = "Jane Doe";
            this.sign.Name = "sign";
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnOpenFolder);
            this.Controls.Add(this.btnPack);
            this.Controls.Add(this.progressBar1);
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.FormShown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
