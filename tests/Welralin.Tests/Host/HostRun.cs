using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Welralin.Tests.Host
{
    // Runs stubs/Host (built with the tests) for a brand with a command script, as a person would
    // pipe one in, and splits its standard output into the screens printed after each command.
    static class HostRun
    {
        public static List<(string Command, string Screen)> Run(string brand, string script)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string root = Path.GetFullPath(Path.Combine(bin.FullName, "../../../../.."));
            string host = Path.Combine(root, "stubs/Host/bin", bin.Parent.Name, bin.Name, "Host.dll");
            var start = new ProcessStartInfo("dotnet", new[] { host, brand })
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(script.Replace("\r", ""));
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120_000))
                {
                    process.Kill(true);
                    throw new TimeoutException("host did not end");
                }
                if (process.ExitCode != 0)
                {
                    throw new Exception("host failed: " + errors.Result);
                }

                var screens = new List<(string, string)>();
                foreach (string part in ("\n" + output).Split("\n--- ", StringSplitOptions.RemoveEmptyEntries))
                {
                    int end = part.IndexOf('\n');
                    screens.Add(end < 0 ? (part, "") : (part.Substring(0, end), part.Substring(end + 1)));
                }
                return screens;
            }
        }
    }
}
