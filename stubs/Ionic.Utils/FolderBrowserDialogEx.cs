// Stand-in for the outside FolderBrowserDialogEx (Ionic.Utils), which no package registry serves:
// it keeps the members MainForm sets and does the work through Windows Forms' own
// FolderBrowserDialog. The options that dialog lacks are kept and have no effect.
using System;
using System.Windows.Forms;

namespace Ionic.Utils
{
    public class FolderBrowserDialogEx
    {
        public Environment.SpecialFolder RootFolder { get; set; }
        public bool ShowEditBox { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public bool NewStyle { get; set; }
        public string Description { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public string SelectedPath { get; set; }
        public bool DontIncludeNetworkFoldersBelowDomainLevel { get; set; }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.RootFolder = RootFolder;
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.SelectedPath = SelectedPath;
                DialogResult result = dialog.ShowDialog(owner);
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
