using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Welralin.Tests.Host
{
    // Runs stubs/Host (built with the tests) for a brand with a command script, as a person would
    // pipe one in, and splits its standard output into the screens printed after each command.
    static class HostRun
    {
        // The logins most jobs start with: jan in Tornera's demo group, and jan in Norsavan, who
        // connects to the trading stand-in despite its self-signed certificate.
        public const string TorneraLogin = "\ntype Group demo\ntype UserName jan\ntype Password tajne123\ntap Login\nwait 2\n";
        public const string NorsavanLogin = "\ntype UserName jan\ntype Password tajne123\ntap Login\nwait 2\ntap MessageBoxButton2\nwait 3\n";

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

        // The scripts one after another on one storage folder (WELRALIN_HOST_STORAGE), each run a
        // restart of the app on what the one before kept (the app's, the key store's and the
        // stand-in servers' state).
        public static List<List<(string Command, string Screen)>> Restarted(string brand, params string[] scripts)
        {
            string storage = Path.Combine(Path.GetTempPath(), "welralin-kept-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
                return scripts.Select(script => Run(brand, script)).ToList();
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
        }
    }
}
