// Stand-in for the separate tips library (Tips.dll) that the main window's Tips button needs
// beside the program: it shows a short list of tips on using the window.
using System.Windows.Forms;

namespace Tips
{
    public static class TipsHelper
    {
        private const string TipsText =
            "Create: choose a logo.bin, then a folder; the logo is unpacked there into pictures.\n" +
            "Edit the pictures in any editor, keeping their sizes; a picture of the wrong size is marked red.\n" +
            "Double-click a picture to choose another size for its block.\n" +
            "Pack writes logo.bin and flash.pnf into the project folder.\n" +
            "Drop one picture on the window to make a boot logo of it.";

        public static void ShowTips(IWin32Window owner)
        {
            MessageBox.Show(owner, TipsText, "Tips", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
