using System;
using System.Text;
using System.Windows.Forms;

namespace LogoBuilder
{
    static class ExceptionHelper
    {
        /// <summary>
        /// Sends the window's exceptions to Application.ThreadException.
        /// </summary>
        public static void Initialize()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        }

        /// <summary>
        /// The message of the exception followed by those of its inner exceptions, one a line.
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            StringBuilder builder = new StringBuilder(ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                builder.AppendLine().Append(inner.Message);
            return builder.ToString();
        }
    }
}
