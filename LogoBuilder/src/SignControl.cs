using System.Windows.Forms;

namespace LogoBuilder
{
    /// <summary>
    /// The signature in the main window's panel.
    /// </summary>
    sealed class SignControl : Label
    {
    }
}
