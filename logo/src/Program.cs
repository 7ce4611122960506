/*
 * Acts as a console front end for LogoBuilder.exe, which is looked up in this assembly's
 * directory. With three or more arguments, Main rebuilds them into one command line, runs the tool
 * and waits up to a minute. It then prints a message for the tool's exit code and exits with that
 * same code. With fewer arguments it prints usage help instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace logo
{
    class Program
    {
        static void Main(string[] args)
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // If the directory cannot be resolved, rootPath is empty and Path.Combine yields the
            // bare file name LogoBuilder.exe.
            var rootPath = Path.GetDirectoryName(assemblyLocation) ?? "";
            // Three is the minimum: the command word and two paths. Extra arguments are forwarded
            // too.
            if (args.Length > 2)
            {
                string argList = "";
                foreach (string argument in args)
                {
                    // An argument holding a space, tab or quote is wrapped in quotes so the
                    // companion tool still reads it as one argument; its quotes, and the
                    // backslashes before them or at its end, are escaped.
                    if (argument.Contains(" ") || argument.Contains("\t") || argument.Contains("\""))
                    {
                        // For example, C:\my dir\ only has its trailing backslash doubled, giving
                        // "C:\my dir\\", so the closing quote stays unescaped. The argument a "b
                        // becomes "a \"b". Every piece is prefixed with a space, so the built
                        // string starts with one.
                        argList = string.Format("{0}{2}\"{1}\"", argList,
                            Regex.Replace(Regex.Replace(argument, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1"), (string.IsNullOrEmpty(argument) ? "" : " "));
                    }
                    else
                    {
                        // An empty argument adds neither text nor a space, so it is dropped from
                        // the command line.
                        argList = string.Format("{0}{2}{1}", argList, argument, (string.IsNullOrEmpty(argument) ? "" : " "));
                    }

                }

                var process = Process.Start(Path.Combine(rootPath, "LogoBuilder.exe"), argList);
                // If Process.Start returns null, nothing is printed and Main returns with exit
                // code 0.
                if (process != null)
                {
                    // 60000 ms is the one minute the timeout message below refers to.
                    process.WaitForExit(60000);
                    if (process.HasExited)
                    {
                        int code = process.ExitCode;
                        // Codes outside 0 to 7 print nothing but are still passed to
                        // Environment.Exit.
                        switch (code)
                        {
                            case 0:
                                Console.WriteLine("Succesful!");
                                break;
                            case 1:
                                Console.WriteLine("Unknown arguments collection. Type \"logo\" to see help message.");
                                break;
                            case 2:
                                Console.WriteLine("Unknown error. Try to do it manually to see the error message.");
                                break;
                            case 3:
                                Console.WriteLine("Error in data length. Try another logo.bin file.");
                                break;
                            case 4:
                                Console.WriteLine("No images found");
                                break;
                            case 5:
                                Console.WriteLine("Duplicate in sizes.txt. Init failed.");
                                break;
                            case 6:
                                Console.WriteLine("Common error while unpacking the project. Try to do it manually to see the error message.");
                                break;
                            case 7:
                                Console.WriteLine("Unknown image size");
                                break;
                        }
                        // The tool's exit code becomes this program's, so calling scripts see the
                        // same value.
                        Environment.Exit(code);
                    }
                    else
                    {
                        Console.WriteLine("LogoBuilder works for 1 minute already. Don't want to wait it to exit more. Exiting...");
                        // A timeout exits with 1, the code the tool uses for unknown arguments, so
                        // only the printed text tells them apart.
                        Environment.Exit(1);
                    }
                }
            }
            else
            {
                const string helpMessage = "Program usage:\r\n" +
                                           "    logo unpack|pack|bl2img|img2bl path1 path2\r\n\r\n" +
                                           "    - unpack: unpack the logo.bin file\r\n" +
                                           "      path1 - path to logo.bin file\r\n" +
                                           "      path2 - path to new project directory (path must exist)\r\n\r\n" +
                                           "    - pack: make new logo.bin file from the project\r\n" +
                                           "      path1 - path to project directory\r\n" +
                                           "      path2 - path to new logo.bin file\r\n\r\n" +
                                           "    - bl2img: convert boot_logo to an image\r\n" +
                                           "      path1 - path to boot_logo file\r\n" +
                                           "      path2 - path to new image file\r\n\r\n" +
                                           "    - img2bl: convert image to boot_logo file\r\n" +
                                           "      path1 - path to image file\r\n" +
                                           "      path2 - path to new boot_logo file";
                // Main then returns without Environment.Exit, so the exit code is 0.
                Console.WriteLine(helpMessage);
            }
        }
    }
}
