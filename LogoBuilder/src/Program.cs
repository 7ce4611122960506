/*
 * Starts the program either as a one-shot command or as the windowed editor. With three or more
 * arguments, the first three go to RunArgs and the process exits with errCode. Otherwise a single
 * argument may set the UI culture before MainForm runs, and global handlers show any unhandled
 * exception in a message box.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LogoBuilder
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ExceptionHelper.Initialize();
            // Any arguments after the third are ignored.
            if (args.Length >= 3)
            {
                RunArgs(args[0], args[1], args[2]);
                Environment.Exit(errCode);
                return;
            }
            else
            {
                // try to apply the requested UI language
                if (args.Length == 1)
                {
                    try
                    {
                        // The argument is a culture name such as "ru-RU". An unknown name throws,
                        // and the empty catch keeps the default culture.
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(args[0]);
                    }
                    catch { }
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Both handlers show the whole exception text, stack trace included.
            Application.ThreadException += ApplicationOnThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            Application.Run(new MainForm());
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            RTLMessageBox.Show(e.ExceptionObject.ToString(), @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private static void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            RTLMessageBox.Show(e.Exception.ToString(), @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// The process exit code in command mode: 0 on success, 1 for an unknown command, and
        /// otherwise LogoProject.ErrorCode or 2.
        /// </summary>
        static private int errCode;

        /// <summary>
        /// Switches: -u (unpack) unpacks file arg1 into folder arg2, -p (pack) packs folder arg1 into
        /// file arg2, -unpack (bl2img) writes boot logo arg1 as an image at arg2, -bootlogo (img2bl)
        /// turns image arg1 into a boot logo at arg2.
        /// </summary>
        static private void RunArgs(string command, string arg1, string arg2)
        {
            try
            {
                // No form exists in command mode, so null is passed in its place and no progress
                // callbacks are given below.
                LogoProject.Init(new System.Resources.ResourceManager(@"LogoBuilder.Res.Form",
                    typeof(MainForm).Assembly), null);
                switch (command)
                {
                    case "-u":
                    case "unpack":
                        {
                            LogoProject.CreateProject(arg1, arg2, null);
                            break;
                        }
                    case "-p":
                    case "pack":
                        {
                            // Packing loads the folder arg1 as a project first, then writes the
                            // packed file to arg2.
                            LogoProject.OpenProject(arg1);
                            LogoProject.PackProject(null, arg2);
                        }
                        break;
                    case "-unpack":
                    case "bl2img":
                        {
                            var img = LogoProject.BootLogoToImage(arg1);
                            LogoProject.UnpackBootLogo(img, arg2, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        break;
                    case "-bootlogo":
                    case "img2bl":
                        {
                            var img = LogoProject.ImageFromFile(arg1);
                            LogoProject.ImageToBootLogo(img, arg2, null);
                        }
                        break;
                    default:
                        errCode = 1;
                        break;
                }
            }
            catch (Exception)
            {
                // At this point the error code is taken from LogoProject. If that is zero as well,
                // the general error code 2 is used.
                if (errCode == 0)
                    errCode = LogoProject.ErrorCode;
                if (errCode == 0)
                    errCode = 2;// common error
            }
        }

    }
}
