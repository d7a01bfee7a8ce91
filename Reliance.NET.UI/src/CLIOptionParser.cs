/*
 * Turns the process's command-line arguments into a CLIOptions, with firmware auto-update on
 * unless -n or --skip-fw-update appears. The -h switch prints the help text and parsing goes on;
 * any exception is written to the console, and the options gathered so far are returned.
 */
using System;
using System.Text;

namespace Reliance.NET.UI
{
    internal static class CLIOptionParser
    {
        public static CLIOptions Parse()
        {
            // The first element is the program path; it matches no switch and is ignored because
            // no -f comes before it.
            string[] args = Environment.GetCommandLineArgs();

            CLIOptions cliOptions = new()
            {
                EnableFirmwareAutoUpdate = true
            };

            try
            {
                bool opt_f = false;
                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "-h":
                        case "--help":
                            Console.WriteLine(cliOptions.ToString());
                            continue;
                        case "-n":
                        case "--skip-fw-update":
                            cliOptions.EnableFirmwareAutoUpdate = false;
                            continue;
                        case "-f":
                        case "--flash-update":
                            // This only arms opt_f: the path is the next argument that is not a
                            // switch, so "-f -n a.bin" still flashes a.bin, and a trailing -f
                            // leaves the path null.
                            opt_f = true;
                            continue;
                    }

                    if (opt_f)
                    {
                        cliOptions.ImmediateFirmwareUpdate = arg;
                        opt_f = false;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("Bad command line args: {0}", ex.Message);
            }

            return cliOptions;
        }
    }

    internal class CLIOptions
    {
        public bool EnableFirmwareAutoUpdate { get; set; }
        public string? ImmediateFirmwareUpdate { get; set; }
        /// <summary>
        /// Returns the usage text, not the current option values.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new();

            builder.AppendLine("Reliance Tools Uber Options");
            builder.AppendLine();
            builder.AppendLine("-n, --skip-fw-update\tSkips auto updating firmware for this session");
            builder.AppendLine("-f, --flash-update [path]\tFlash updates the specified file to next connected printer");
            builder.AppendLine("-h, --help\tShow this help message");

            return builder.ToString();
        }
    }
}
