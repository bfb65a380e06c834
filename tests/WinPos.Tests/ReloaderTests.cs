/*
 * Runs the built reloader.exe with -u and three installer paths, one of which does not exist. It
 * checks that the two existing shell scripts run in the order given and that the progress lines
 * count only those two. Each script appends its own name to ran.txt, so the file's lines show
 * which scripts ran and in what order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// The built reloader.exe run as its users run it; the installers are shell scripts that
    /// append their names to a file, so the test runs where a shell is (Mono on Linux).
    /// </summary>
    public class ReloaderTests
    {
        [Fact]
        public void InstallersThatExistRunInOrderWithProgress()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var log = Path.Combine(folder, "ran.txt");
            foreach (var name in new[] { "first.sh", "second.sh" })
            {
                // The log path is quoted so a temp folder with spaces still works in the script.
                File.WriteAllText(Path.Combine(folder, name), $"#!/bin/sh\necho {name} >> '{log}'\n");
                // The scripts must be executable before the reloader can start them.
                Process.Start("chmod", $"+x '{Path.Combine(folder, name)}'").WaitForExit();
            }

            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reloader.exe"),
                $"-u '{Path.Combine(folder, "first.sh")}' '{Path.Combine(folder, "missing.sh")}' '{Path.Combine(folder, "second.sh")}'")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = folder
            };
            // A UTF-8 locale lets the Cyrillic progress text reach the redirected output intact.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            string output;
            using (var reloader = Process.Start(start))
            {
                // The output is read to the end before waiting, so a full pipe cannot stall the
                // child process.
                output = reloader.StandardOutput.ReadToEnd();
                reloader.WaitForExit(30000);
            }

            // missing.sh is skipped, and the run still goes on to second.sh.
            Assert.Equal(new[] { "first.sh", "second.sh" }, File.ReadAllLines(log));
            Assert.Contains("Установка драйвера 1/2...", output);
            Assert.Contains("Установка драйвера 2/2 завершена", output);
            Directory.Delete(folder, true);
        }
    }
}
