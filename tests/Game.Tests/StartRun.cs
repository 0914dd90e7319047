using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
    /// <summary>
    /// Runs the start program as the README says (the frames, the first scene, the player's taps) in a process of its
    /// own, with a persistent folder of its own unless one is given, and returns what it printed.
    /// </summary>
    static class StartRun
    {
        public static string Run(string tmp, params string[] args)
        {
            Directory.CreateDirectory(tmp);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "start.dll"));
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            psi.Environment["TMPDIR"] = tmp;
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output + err.Result;
            }
        }

        public static string NewFolder() { return Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")); }
    }
}
