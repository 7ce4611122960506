/*
 * Wraps MessageBox.Show so the dialog reads and aligns right to left when the current UI culture's
 * text does. The four-argument form passes no owner.
 */
using System.Globalization;
using System.Windows.Forms;

namespace LogoBuilder
{
    /// <summary>
    /// A MessageBox that reads right to left when the UI culture does.
    /// </summary>
    static class RTLMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Zero means no options: the text reads left to right and aligns left.
            MessageBoxOptions options = 0;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            // The first button stays the default in either direction.
            return MessageBox.Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, options);
        }
    }
}
