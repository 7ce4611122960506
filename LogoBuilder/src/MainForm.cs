/*
 * Runs the editor's main window: every project action goes through the static LogoProject, and the
 * results are shown as a row of image previews. Creating a project (unpacking a chosen logo binary
 * into a folder), opening a folder, or reopening the last folder when the form is first shown all
 * end in AfterProjectCreated. That method saves the settings, builds previews from
 * LogoProject.BlockList, checks every image and starts a FileSystemWatcher whose events call
 * RefreshImages again on the UI thread. Packing is allowed only when every preview loads. Separate
 * boot-logo conversions run from drag and drop or from two buttons, and long work is wrapped in
 * SetProgressState(true/false).
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Ionic.Utils;
using LogoBuilder;
using LogoBuilder.Properties;
using Tips;

namespace LogoBuilder
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Null until the first FillPictureBoxesList; each preview's Tag, not its position here,
        /// holds the BlockList index it stands for.
        /// </summary>
        private List<ImagePreviewControl> pictureBoxes;
        /// <summary>
        /// Supplies localized texts by key; every lookup below falls back with ?? because GetString
        /// returns null for a missing key. The same manager is handed to LogoProject.Init.
        /// </summary>
        private readonly ResourceManager rLoc = new ResourceManager("LogoBuilder.Res.Form", typeof(MainForm).Assembly);
        /// <summary>
        /// At most one watcher exists at a time, for the open project folder; it is null while no
        /// project is loaded.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;

        public MainForm()
        {
            // Must run first, since LoadSettings sets up ofdLogoBin, InitTips sets btnTips and
            // SetVersion appends to the title that the resources apply.
            InitializeComponent();
            LoadSettings();
            InitTips();
            SetVersion();

            LogoProject.Init(rLoc, this);
        }

        /// <summary>
        /// Disables every direct child of the form, and so everything inside panel1, while work
        /// runs, and shows the progress bar. Focus is taken back at the end so keyboard input
        /// returns to the form.
        /// </summary>
        private void SetProgressState(bool progress)
        {
            foreach (Control c in Controls)
            {
                c.Enabled = !progress;
            }
            progressBar1.Visible = progress;

            if (!progress)
            {
                if (!Focused)
                    Focus();
            }
        }

        private void SetVersion()
        {
            var attributes = GetType().Assembly.GetCustomAttributes(
                typeof(System.Reflection.AssemblyFileVersionAttribute), true);
            if (attributes.Length > 0)
            {
                Text += @" v" + ((System.Reflection.AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        private void InitTips()
        {
            string path = Path.GetDirectoryName(Application.ExecutablePath);
            if (path == null)
                return;
            string s = Path.Combine(path, "Tips.dll");
            // The tips button appears only when Tips.dll sits next to the executable, because
            // pbTips_Click depends on that library.
            btnTips.Visible = File.Exists(s);
        }

        #region PictureBox

        /// <summary>
        /// Rebuilds the previews from LogoProject.BlockList. Only image lines with at least three
        /// space-separated fields are used: file name, width, height and an optional fourth
        /// integer that defaults to 2 when absent or not a number.
        /// </summary>
        private void FillPictureBoxesList()
        {
            // Layout is suspended so that adding many previews costs one layout pass; the finally
            // block resumes it even if parsing throws.
            flowLayoutPanel1.SuspendLayout();

            try
            {
                ClearPictureBoxes();
                pictureBoxes = new List<ImagePreviewControl>();

                // i is the BlockList index; it feeds the preview's name ("#1" for index 0) and its
                // Tag.
                for (int i = 0; i < LogoProject.BlockList.Count; i++)
                {
                    if (LogoProject.BlockList[i].StartsWith(LogoProject.ImagePrefix))
                    {
                        // Example: "image:img1.png 320 480" gives name "img1.png", width 320,
                        // height 480 and the default 2.
                        var strarr = LogoProject.BlockList[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with fewer than three fields get no preview, so preview positions
                        // and block indexes can differ.
                        if (strarr.Length >= 3)
                        {
                            int colorDepth;
                            // The length test stops strarr[3] being read on three-field lines. "…
                            // 320 480 16" gives 16, and "… 320 480 abc" gives 2.
                            if (strarr.Length <= 3 || !Int32.TryParse(strarr[3], out colorDepth))
                                colorDepth = 2;
                            // Width and height go through Convert.ToInt32, so a non-numeric value
                            // throws and stops the loop. Previews already added remain.
                            var ls = new LogoSize(Convert.ToInt32(strarr[1]), Convert.ToInt32(strarr[2]), colorDepth);
                            // The file name is the first field without the image prefix, resolved
                            // inside the project folder.
                            var pb = new ImagePreviewControl(ls, Path.Combine(LogoProject.ProjectPath, strarr[0].Substring(LogoProject.ImagePrefix.Length)));
                            pb.Name = @"#" + (i + 1);
                            pb.MinimumSize = new Size(76, 135);
                            pb.Location = new Point(0, i);
                            pb.ImageNotFoundVisible = false;
                            pb.Tag = i;
                            // This lets a size chosen in a preview flow back into the project
                            // block.
                            pb.DefaultImageSizeChanged += PictureBoxOnDefaultImageSizeChanged;
                            pictureBoxes.Add(pb);
                            flowLayoutPanel1.Controls.Add(pb);
                        }
                    }
                }
            }
            finally
            {
                flowLayoutPanel1.ResumeLayout();
            }

        }

        /// <summary>
        /// Writes the new size into the block named by the preview's Tag, and only then updates and
        /// reloads the preview. If ChangeImageSize throws, the preview keeps its old size and the
        /// message is shown. A Tag beyond the current BlockList is ignored.
        /// </summary>
        private void PictureBoxOnDefaultImageSizeChanged(object sender, SizeEventHandlerArgs e)
        {
            if (!(sender is ImagePreviewControl preview))
                return;

            var blockIndex = (int)preview.Tag;
            if (blockIndex >= LogoProject.BlockList.Count)
                return;
            LogoSize defaultImageSize = e.DefaultImageSize;
            try
            {
                LogoProject.ChangeImageSize(blockIndex, defaultImageSize, true);
                preview.DefaultImageSize = defaultImageSize;
                preview.LoadAndCheckImg();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Removes and disposes every preview but leaves the list field in place;
        /// FillPictureBoxesList replaces it with a new list.
        /// </summary>
        private void ClearPictureBoxes()
        {
            flowLayoutPanel1.SuspendLayout();

            try
            {
                if (pictureBoxes != null)
                {
                    foreach (ImagePreviewControl pictureBox in pictureBoxes)
                    {
                        flowLayoutPanel1.Controls.Remove(pictureBox);
                        pictureBox.Dispose();
                    }
                }
            }
            finally
            {
                flowLayoutPanel1.ResumeLayout();
            }
        }

        #endregion

        private void LoadSettings()
        {
            // OriginalFileName is used as the starting folder and LastOpenedLogo as the
            // preselected file of the logo-binary dialog.
            ofdLogoBin.InitialDirectory = Settings.Default.OriginalFileName;
            ofdLogoBin.FileName = Settings.Default.LastOpenedLogo;

        }

        /// <summary>
        /// The boot-logo file is chosen before the target folder, so cancelling either dialog
        /// leaves the current project untouched. Settings are stored only when
        /// LogoProject.CreateProject reports success.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            // The folder dialog is built here but shown only after a logo binary is chosen.
            var folderBrowserDialog = CreateFolderBrowserDialog(rLoc.GetString("DescCreate"), true);
            if (ofdLogoBin.ShowDialog(this) != DialogResult.OK)
                return;

            if (folderBrowserDialog.ShowDialog(this) != DialogResult.OK)
                return;

            // The current project is cleared only once both dialogs have been accepted.
            ClearProject();

            SetProgressState(true);
            bool created = false;
            try
            {
                // Progress is reported through PackingProjectProgressHadler. The boolean result
                // decides whether the settings below are stored.
                created = LogoProject.CreateProject(ofdLogoBin.FileName, folderBrowserDialog.SelectedPath, PackingProjectProgressHadler);
            }
            catch (Exception exception)
            {
                // When CreateProject throws, created stays false, so no settings are written and
                // no previews are built.
                string text = rLoc.GetString("Error") ??
                              @"При создании файлов произошла ошибка:";
                RTLMessageBox.Show(this, text + exception.Message,
                    rLoc.GetString("Failure") ?? "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                SetProgressState(false);
            }
            if (created)
            {
                // Stores the logo dialog's current starting folder and chosen file;
                // AfterProjectCreated then saves all settings.
                Settings.Default.OriginalFileName = ofdLogoBin.InitialDirectory;
                Settings.Default.LastOpenedLogo = ofdLogoBin.FileName;
                AfterProjectCreated();
            }
        }

        /// <summary>
        /// Every folder dialog starts at LastProjectPath. showCreateButton is true for creating a
        /// project and false for opening one.
        /// </summary>
        private FolderBrowserDialogEx CreateFolderBrowserDialog(string desc, bool showCreateButton)
        {
            var dialog = new FolderBrowserDialogEx
            {
                RootFolder = Environment.SpecialFolder.Desktop,
                ShowEditBox = true,
                ShowFullPathInEditBox = true,
                NewStyle = true,
                Description = desc,
                ShowNewFolderButton = showCreateButton,
                SelectedPath = Settings.Default.LastProjectPath,
                DontIncludeNetworkFoldersBelowDomainLevel = true
            };
            return dialog;
        }

        /// <summary>
        /// Maximum is set before Value so a value up to the new maximum fits, for example (5, 10)
        /// after an earlier maximum of 3.
        /// </summary>
        private void PackingProjectProgressHadler(int value, int max)
        {
            progressBar1.Maximum = max;
            progressBar1.Value = value;
        }

        /// <summary>
        /// Resets LogoProject and hides the project controls. Removing the watcher stops file
        /// events from refreshing previews that are now disposed.
        /// </summary>
        private void ClearProject()
        {
            LogoProject.Clear();
            btnOpenFolder.Visible = false;
            btnPack.Visible = false;
            progressBar1.Visible = false;
            ClearPictureBoxes();
            RemoveFileSystemWatcher();
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            var folderBrowserDialog = CreateFolderBrowserDialog(rLoc.GetString("DescOpen"), false);

            try
            {
                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The old project is cleared before OpenProject is tried, so a failed open
                    // leaves no project on screen.
                    ClearProject();
                    string path = folderBrowserDialog.SelectedPath;
                    if (LogoProject.OpenProject(path))
                        AfterProjectCreated();
                }
            }
            catch (Exception exception)
            {
                string text = rLoc.GetString("Error2") ??
                              @"Возникла ошибка при открытии проекта:";
                RTLMessageBox.Show(text + exception.Message,
                    rLoc.GetString("Failure") ?? "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Saves LastProjectPath even when it is null, and ReOpenProject then skips it on the next
        /// start. FillPictureBoxesList must come before RefreshImages, which walks pictureBoxes,
        /// and before the watcher, whose events also call RefreshImages.
        /// </summary>
        private void AfterProjectCreated()
        {
            Settings.Default.LastProjectPath = LogoProject.ProjectPath;
            Settings.Default.Save();

            if (LogoProject.ProjectPath == null)
                return;
            btnOpenFolder.Visible = true;
            FillPictureBoxesList();
            RefreshImages();
            CreateFileSystemWatcher();
        }

        private void CreateFileSystemWatcher()
        {
            RemoveFileSystemWatcher();

            // Watches only the project folder itself. Any file change there counts, not only
            // changes to the images.
            this.fileSystemWatcher = new FileSystemWatcher(LogoProject.ProjectPath) { EnableRaisingEvents = true };
            this.fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;

            this.fileSystemWatcher.Changed += new FileSystemEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Created += new FileSystemEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Renamed += new RenamedEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Deleted += new FileSystemEventHandler(this.OnFileSystemChanged);
        }

        /// <summary>
        /// Stops events and detaches the handlers at once. Disposal of the old watcher is queued on
        /// the form's message loop, and the field is cleared immediately so CreateFileSystemWatcher
        /// can start a new one.
        /// </summary>
        private void RemoveFileSystemWatcher()
        {
            if (fileSystemWatcher == null)
                return;
            fileSystemWatcher.EnableRaisingEvents = false;
            this.fileSystemWatcher.Changed -= new FileSystemEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Created -= new FileSystemEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Renamed -= new RenamedEventHandler(this.OnFileSystemChanged);
            this.fileSystemWatcher.Deleted -= new FileSystemEventHandler(this.OnFileSystemChanged);
            var fsw = this.fileSystemWatcher;
            BeginInvoke(new MethodInvoker(fsw.Dispose), new object[] { (AsyncCallback)(asyncResult => { }), null });
            this.fileSystemWatcher = null;
        }

        /// <summary>
        /// Runs on a watcher thread: it waits 500 ms, then queues RefreshImages on the UI thread.
        /// Any exception, for example when the form can no longer take BeginInvoke, is discarded.
        /// </summary>
        private void OnFileSystemChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            try
            {
                System.Threading.Thread.Sleep(500); // delay...
                BeginInvoke(new MethodInvoker(delegate { RefreshImages(); }));
            }
            catch { }
        }

        /// <summary>
        /// Reloads every preview. Previews that fail show their expected size text as a tooltip,
        /// and the tooltip is cleared on the others. The result is true only when all load, and it
        /// is also true with no previews, but the pack button is then disabled.
        /// </summary>
        private bool RefreshImages()
        {
            var fHasAllImage = true;
            for (var i = 0; i < pictureBoxes.Count; i++)
            {
                var result = pictureBoxes[i].LoadAndCheckImg();
                toolTip1.SetToolTip(pictureBoxes[i].pictureBox1, !result ? pictureBoxes[i].LogoSizeTxt : "");
                // LoadAndCheckImg has already run before the &&, so a failing image never stops
                // the later previews from being checked.
                fHasAllImage = fHasAllImage && result;
            }

            btnPack.Visible = true;
            btnPack.Enabled = fHasAllImage && pictureBoxes.Count > 0;
            return fHasAllImage;
        }

        /// <summary>
        /// Images are checked again just before packing. The packed file is written as Res.FLASHBIN
        /// in the project folder and then copied to flash.pnf, replacing any older copy. A pack
        /// failure returns early, and the finally block still re-enables the form. A copy failure
        /// is reported on its own and leaves the packed file in place.
        /// </summary>
        private void btnPack_Click(object sender, EventArgs e)
        {
            SetProgressState(true);
            try
            {
                if (RefreshImages())
                {
                    try
                    {
                        LogoProject.PackProject(PackingProjectProgressHadler, Path.Combine(LogoProject.ProjectPath, Res.FLASHBIN));
                    }
                    catch (Exception exception)
                    {
                        string text = rLoc.GetString("Error3") ??
                                      @"При сборке проекта произошла ошибка:";
                        RTLMessageBox.Show(this, text + exception.Message,
                            rLoc.GetString("Failure") ?? "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    try
                    {
                        // flash.pnf from an earlier pack is overwritten.
                        File.Copy(Path.Combine(LogoProject.ProjectPath, Res.FLASHBIN),
                            Path.Combine(LogoProject.ProjectPath, "flash.pnf"), true);
                    }
                    catch (Exception exception)
                    {
                        string text = rLoc.GetString("Error4") ??
                                      @"При изменении названия произошла ошибка:";
                        RTLMessageBox.Show(this, text + exception.Message,
                            rLoc.GetString("Failure") ?? "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            finally
            {
                SetProgressState(false);
            }
        }

        private void btnOpenFolder_Click(object sender, EventArgs e)
        {
            // Opens the project folder in the system shell.
            System.Diagnostics.Process.Start(LogoProject.ProjectPath);
        }

        private void FormShown(object sender, EventArgs eventArgs)
        {
            // Reopening runs on Shown, so the window is visible before the project loads.
            ReOpenProject();
        }

        private void ReOpenProject()
        {
            // An empty setting, as on a first start, opens nothing.
            string path = Settings.Default.LastProjectPath;
            if (!string.IsNullOrEmpty(path) && LogoProject.OpenProject(path))
                AfterProjectCreated();
        }

        private void pbTips_Click(object sender, EventArgs e)
        {
            TipsHelper.ShowTips(this);
        }

        private void btnWeb_Click(object sender, EventArgs e)
        {
            // Any UI culture whose name contains "ru", such as "ru-RU", gets the Russian-language
            // page; all others get the second page.
            System.Diagnostics.Process.Start(System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Contains("ru") ? "https://forum-ru.example/topic/logobuilder" : "https://forum.example/thread/logobuilder");

        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // A failure here is only shown; e.Cancel is not set, so the form still closes.
                LogoProject.SaveSettings();
            }
            catch (Exception exception)
            {
                RTLMessageBox.Show(exception.Message, @"", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The wheel scrolls the preview strip sideways by 70 per event, clamped to the scrollbar
        /// range. From 100, a Delta of +120 gives 30, and a Delta of -120 gives 170 unless Maximum
        /// is smaller.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (flowLayoutPanel1.HorizontalScroll.Visible)
            {
                flowLayoutPanel1.HorizontalScroll.Value = Math.Max(flowLayoutPanel1.HorizontalScroll.Minimum, Math.Min(flowLayoutPanel1.HorizontalScroll.Maximum, flowLayoutPanel1.HorizontalScroll.Value - Math.Sign(e.Delta) * 70));
                flowLayoutPanel1.PerformLayout();
            }
        }

        /// <summary>
        /// Accepts a drop only for exactly one existing file; a folder fails File.Exists and is
        /// refused. The FileDrop data is a string array, which matches IList&lt;string&gt;.
        /// </summary>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (e.Data.GetData(DataFormats.FileDrop) is IList<string> data)
                    if (data.Count == 1)
                    {
                        string fileName = data[0];
                        if (File.Exists(fileName))
                        {
                            e.Effect = DragDropEffects.All;
                        }
                    }
            }
        }

        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            // The same checks are repeated on drop before the file is converted into a boot logo.
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (e.Data.GetData(DataFormats.FileDrop) is IList<string> data)
                    if (data.Count == 1)
                    {
                        string fileName = data[0];
                        if (File.Exists(fileName))
                        {
                            MakeBootLogo(fileName);
                        }
                    }
            }
        }

        /// <summary>
        /// The image is loaded before the save dialog opens, so an unreadable file fails at once.
        /// With no saved boot logo yet, the dialog starts in the project folder with the default
        /// name; otherwise it starts at the last saved file. The settings are updated only after
        /// ImageToBootLogo returns.
        /// </summary>
        private void MakeBootLogo(string fileName)
        {
            try
            {
                var img = LogoProject.ImageFromFile(fileName);
                var lastSavedBootLogo = Settings.Default.LastSavedBootLogo;

                if (string.IsNullOrEmpty(lastSavedBootLogo))
                {
                    saveFileDialog1.InitialDirectory = LogoProject.ProjectPath;
                    saveFileDialog1.FileName = Res.BOOTLOGOFILE;
                }
                else
                {
                    saveFileDialog1.InitialDirectory = Path.GetDirectoryName(lastSavedBootLogo);
                    saveFileDialog1.FileName = lastSavedBootLogo;
                }

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // Maximum is fixed at 100 because the callback below reports a percent
                    // straight into Value.
                    progressBar1.Maximum = 100;
                    SetProgressState(true);
                    LogoProject.ImageToBootLogo(img, saveFileDialog1.FileName,
                        percent =>
                        {
                            progressBar1.Value = percent;
                            // free message queue
                            System.Windows.Forms.Application.DoEvents();
                        });
                    Settings.Default.LastSavedBootLogo = saveFileDialog1.FileName;
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                string text = rLoc.GetString("ErrorBootLogo") ??
                              "Не удалось создать новый загрузчик:";
                RTLMessageBox.Show(text + ex.Message,
                    rLoc.GetString("Failure") ?? "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs on every path, including a cancelled dialog or an exception.
                SetProgressState(false);
            }
        }

        private void btnCreateBootLogo_Click(object sender, EventArgs e)
        {
            if (ofdImage.ShowDialog(this) == DialogResult.OK)
                MakeBootLogo(ofdImage.FileName);
        }

        /// <summary>
        /// A null result from BootLogoToImage ends the command quietly without asking where to save.
        /// </summary>
        private void btnOpenBootLogo_Click(object sender, EventArgs e)
        {
            try
            {
                // Unlike MakeBootLogo, this command does not switch the form into progress state.
                if (ofdBootLogo.ShowDialog(this) == DialogResult.OK)
                {
                    var img = LogoProject.BootLogoToImage(ofdBootLogo.FileName);
                    if (img == null)
                        return;
                    saveFileDialog1.InitialDirectory = LogoProject.ProjectPath;
                    saveFileDialog1.FileName = Res.LOGOFILENAME;
                    if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
                    {
                        LogoProject.UnpackBootLogo(
                            img, saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                RTLMessageBox.Show(ex.Message, rLoc.GetString("Failure") ?? "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
