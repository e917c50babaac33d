using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using Welsaria.Omega.Core.Configuration.Ets.Launcher.UserSettings;

namespace Welsaria.Omega.Core.Configuration.Ets.Launcher
{
    /// <summary>
    /// Starts the ETS program and drives it through its standard input ("show", "hide", "exit").
    /// ETS writes "ready" on its standard output once its project is open.
    /// </summary>
    public class EtsLauncher
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const string BusInterfaceSettingsFile = "BusInterface.json";
        private const string UserSettingsVariable = "ETS_USER_SETTINGS";
        private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(5);

        private readonly string exe;
        private readonly string[] args;
        private readonly string userSettingsPath;

        public EtsLauncher(string exe, string[] args, string userSettingsPath)
        {
            this.exe = exe;
            this.args = args ?? new string[0];
            this.userSettingsPath = userSettingsPath;
        }

        /// <summary>
        /// The launcher whose ETS was started last; ETS's services and runtime network use it.
        /// </summary>
        internal static EtsLauncher Current { get; private set; }

        public Process Process { get; private set; }

        internal EtsBusInterface BusInterface { get; private set; }

        internal string ProjectName { get; private set; }

        internal bool IsRunning => Process != null && !Process.HasExited;

        /// <summary>
        /// Writes the bus interface into ETS's user settings, then starts ETS hidden with the
        /// plug-in, trying up to maxretry times until it reports ready.
        /// </summary>
        public void StartHiddenEts5(int maxretry, string additionalArguments, EtsBusInterface busInterface, string pluginId)
        {
            Directory.CreateDirectory(userSettingsPath);
            File.WriteAllText(Path.Combine(userSettingsPath, BusInterfaceSettingsFile), JsonConvert.SerializeObject(busInterface.ToSettings(), Formatting.Indented));

            string arguments = string.Join(" ", args) + " " + additionalArguments + " /plugin=" + pluginId;
            for (int attempt = 1; attempt <= maxretry; attempt++)
            {
                var ready = new ManualResetEventSlim(false);
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(exe, arguments)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true
                    }
                };
                process.StartInfo.Environment[UserSettingsVariable] = userSettingsPath;
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        return;
                    }
                    logger.Info("ETS: " + e.Data);
                    if (e.Data == "ready")
                    {
                        ready.Set();
                    }
                };
                process.Start();
                process.BeginOutputReadLine();

                if (ready.Wait(ReadyTimeout) && !process.HasExited)
                {
                    Process = process;
                    BusInterface = busInterface;
                    Match project = Regex.Match(additionalArguments ?? string.Empty, "/project=\"?([^\"]*)\"?");
                    ProjectName = project.Success ? project.Groups[1].Value : null;
                    Current = this;
                    Hide();
                    return;
                }

                logger.Warn("ETS did not get ready, attempt " + attempt + " of " + maxretry);
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }

            throw new InvalidOperationException("ETS did not start after " + maxretry + " attempts");
        }

        public void Show()
        {
            Send("show");
        }

        public void Hide()
        {
            Send("hide");
        }

        /// <summary>
        /// Asks ETS to exit and kills it when it has not within a few seconds.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            Send("exit");
            if (!Process.WaitForExit((int)StopTimeout.TotalMilliseconds))
            {
                Process.Kill();
                Process.WaitForExit();
            }
        }

        /// <summary>
        /// Stops this ETS and kills every other process of the same program.
        /// </summary>
        public void KillAll()
        {
            Stop();
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    logger.Warn("Could not kill ETS process " + process.Id + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the project of that name from the ETS project store, if it is there.
        /// </summary>
        public static void DeleteProject(string storePath, string name)
        {
            string projectPath = Path.Combine(storePath, name);
            if (Directory.Exists(projectPath))
            {
                Directory.Delete(projectPath, true);
                logger.Info("Deleted ETS project \"" + projectPath + "\"");
            }
        }

        private void Send(string command)
        {
            if (!IsRunning)
            {
                return;
            }
            Process.StandardInput.WriteLine(command);
            Process.StandardInput.Flush();
        }
    }
}
