using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace QuanoBex.Tests
{
    /// <summary>
    /// Runs the start in a process and a working folder of its own, since the plug-in's items and
    /// hooks are static and load once per process.
    /// </summary>
    internal static class Start
    {
        /// <summary>
        /// Returns what the start printed for the script, and the config file after the run; a
        /// config text given is written to the config file first.
        /// </summary>
        public static (string output, string config) Run(string script, string config = null)
        {
            string folder = Directory.CreateTempSubdirectory("quanobex-").FullName;
            string configPath = Path.Combine(folder, "BepInEx", "config", "com.ixladex.phreelitemmod.cfg");
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                File.WriteAllText(configPath, config);
            }
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                process.StandardInput.Write(script);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                string written = File.Exists(configPath) ? File.ReadAllText(configPath) : null;
                Directory.Delete(folder, true);
                return (output, written);
            }
        }

        /// <summary>
        /// What each `show` of the body printed, in order.
        /// </summary>
        public static string[] Shown(string output, string body) =>
            output.Split('\n').Where(line => line.StartsWith(body + " maxHealth=")).Select(line => line.Trim() + " ").ToArray();
    }
}
