/*
 * Starts ETS hidden in the background on a chosen bus interface and keeps one shared launcher for
 * showing, hiding and stopping it. LaunchEtsBackgroundApplication turns a
 * DisplayConnectionInterface, or default USB parameters when none is given, into an
 * EtsBusInterface. It records that choice in the static Current* properties and hands the
 * interface to LaunchEtsProcess. LaunchEtsProcess builds a new EtsLauncher, stores it on the
 * singleton, kills earlier ETS processes, deletes the template project from the project store and
 * starts ETS importing the bundled template. The show, hide and kill methods do nothing, and
 * IsEtsRunning returns false, while no launcher is stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Knx.Bus.Common;
using NLog;
using Welsaria.Omega.Core.Configuration.Ets.Launcher;
using Welsaria.Omega.Core.Configuration.Ets.Launcher.UserSettings;
using System.Net.NetworkInformation;
using Knx.Bus.Common.Configuration;

namespace JaldeMex.Omega.Services.Standalone.EtsManagement
{
    public class EtsManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private EtsLauncher etsLauncher;
        private const string ETS_PLUGIN_ID = "M0064-A0058";
        private const string ETS_TEMPLATE_PROJECT_NAME = "eConfigureTemplateProject";
        private const string EtsPathVariable = "ETS_PATH";
        /// <summary>
        /// The template project is expected in a Resources folder beside the running assembly; the
        /// path is joined with a backslash, Windows style.
        /// </summary>
        private static readonly string ETS_TEMPLATE_PROJECT_PATH =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\eConfigureTemplateProject.knxproj";

        private static EtsManager instance;

        private EtsManager()
        {
        }

        /// <summary>
        /// Created on the first read and reused afterwards.
        /// </summary>
        public static EtsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EtsManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// LaunchEtsProcess replaces this on every launch, so the methods below act on the launcher
        /// from the latest launch.
        /// </summary>
        public EtsLauncher EtsLauncher
        {
            get => etsLauncher;
            set => etsLauncher = value;
        }

        public void ShowETS()
        {
            if (etsLauncher != null)
            {
                etsLauncher.Show();
            }
        }

        public void HideETS()
        {
            if (etsLauncher != null)
            {
                etsLauncher.Hide();
            }
        }

        public void KillETS()
        {
            if (etsLauncher != null)
            {
                etsLauncher.Stop();
            }
        }

        public void KillAllETSProcesses()
        {
            if (etsLauncher != null)
            {
                etsLauncher.KillAll();
            }
        }

        /// <summary>
        /// Returns false when there is no launcher or the launcher has no process; otherwise
        /// returns true until that process exits.
        /// </summary>
        public bool IsEtsRunning()
        {
            if (etsLauncher?.Process == null)
            {
                return false;
            }

            return !etsLauncher.Process.HasExited;
        }

        /// <summary>
        /// These are static records of the settings used by the last launch, written only by
        /// LaunchEtsBackgroundApplication; each branch updates a different subset.
        /// </summary>
        public static InterfaceType CurrentInterface { get; set; } 
        public static string CurrentPreferredAddressToOpen { get; set; }
        public static ushort CurrentKnxManufacturerId { get; set; }
        public static string CurrentDevicePath { get; set; }
        public static string CurrentIndividualAddress{ get; set; }

        public static void LaunchEtsBackgroundApplication(DisplayConnectionInterface connectionInterface = null, bool individualAddressChanged = false)
        {
            try
            {
                EtsBusInterface etsInterface;
                if (connectionInterface == null)
                {
                    var usbConnectorParameters = new UsbConnectorParameters();
                    // Default parameters are used when no interface is given; a missing
                    // manufacturer id becomes 0 through GetValueOrDefault.
                    etsInterface = new EtsUsbBusInterface((string)usbConnectorParameters.PreferredAddressToOpen, usbConnectorParameters.KnxManufacturerId.GetValueOrDefault(), usbConnectorParameters.DevicePath);
                    CurrentInterface = InterfaceType.USB;
                    CurrentPreferredAddressToOpen = (string)usbConnectorParameters.PreferredAddressToOpen;
                    CurrentKnxManufacturerId = usbConnectorParameters.KnxManufacturerId.GetValueOrDefault();
                    CurrentDevicePath = usbConnectorParameters.DevicePath;
                }
                else if (connectionInterface.Type == "Ethernet")
                {
                    etsInterface = new EtsIpTunnelingBusInterface((string)connectionInterface.IndividualAddress, connectionInterface.ConnectionString, connectionInterface.MacAddress, connectionInterface.IpAddress, connectionInterface.Port, connectionInterface.UseNat);
                    CurrentInterface = InterfaceType.Ethernet;
                    // The Ethernet branch updates only CurrentInterface and
                    // CurrentIndividualAddress, so the USB-related values keep whatever an earlier
                    // launch stored.
                    CurrentIndividualAddress = (string)connectionInterface.IndividualAddress;
                }
                else
                {
                    // KnxManufacturerId.Value throws InvalidOperationException when it is null;
                    // the catch below wraps that in EtsLaunchFailedException.
                    etsInterface = new EtsUsbBusInterface((string)connectionInterface.PreferredAddressToOpen, connectionInterface.KnxManufacturerId.Value, connectionInterface.DevicePath);
                    CurrentInterface = InterfaceType.USB;
                    // The bus interface always uses the new PreferredAddressToOpen, but the
                    // recorded value changes only when the caller passes individualAddressChanged.
                    if (individualAddressChanged)
                    {
                        CurrentPreferredAddressToOpen = (string)connectionInterface.PreferredAddressToOpen;
                    }
                    CurrentKnxManufacturerId = connectionInterface.KnxManufacturerId.Value;
                    CurrentDevicePath = connectionInterface.DevicePath;
                }

                LaunchEtsProcess(etsInterface);
            }
            catch (Exception ex)
            {
                // Any failure in the try, including one from LaunchEtsProcess, is logged and
                // rethrown as EtsLaunchFailedException with the original exception as inner.
                logger.Error(ex, "Error while launching ETS application: {0}", ex);
                throw new EtsLaunchFailedException("Impossible to launch ETS", ex);
            }
        }

        private static void LaunchEtsProcess(EtsBusInterface etsInterface)
        {
            // Takes the parent of the roaming app data folder, for example ...\AppData\Roaming
            // becomes ...\AppData, which later becomes ...\AppData\Local\KNX\ETS5. A null parent
            // throws, and the caller wraps that exception.
            DirectoryInfo parentFolder = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if(parentFolder == null)
            {
                throw new InvalidOperationException("Unable to get ApplicationData path");
            }
            var userSettingsPath = parentFolder.FullName;
            // On a 64-bit OS this is the 32-bit Program Files folder, e.g. C:\Program Files
            // (x86)\ETS5\ETS5.exe, unless the environment variable ETS_PATH names the ETS
            // program to start.
            var etsPath = Environment.GetEnvironmentVariable(EtsPathVariable) ?? Path.Combine(Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles), "ETS5", "ETS5.exe");
            var etsClientArg = "ETS5C";
            var etsNetworkArg = "ETS5N";
            userSettingsPath = Path.Combine(userSettingsPath, @"Local\KNX\ETS5");
            // The project store lives in the all-users app data folder; the template project is
            // deleted from it on every launch.
            var projectStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"KNX\ETS5\ProjectStore");

            logger.Info("ETS user settings path is \"" + userSettingsPath + "\"");
            logger.Info("Launch ETS application \"" + etsPath + "\"");

            // The new launcher is stored before the kill, so KillAllETSProcesses runs on it
            // instead of returning early because the launcher is null.
            Instance.EtsLauncher = new EtsLauncher(etsPath, new[] { etsClientArg, etsNetworkArg }, userSettingsPath);
            // Old ETS processes are killed and the earlier template project is deleted before the
            // hidden start, so every launch imports the bundled template again under the same
            // project name.
            Instance.KillAllETSProcesses();
            EtsLauncher.DeleteProject(projectStorePath, ETS_TEMPLATE_PROJECT_NAME);
            // Produces /importproject="<assembly dir>\Resources\eConfigureTemplateProject.knxproj"
            // /project="eConfigureTemplateProject".
            var arg = "/importproject=\"" + ETS_TEMPLATE_PROJECT_PATH + "\" /project=\""+ ETS_TEMPLATE_PROJECT_NAME + "\"";
            // Passes 20 as maxretry, together with the import arguments, the chosen bus interface
            // and the plugin id.
            Instance.EtsLauncher.StartHiddenEts5(maxretry: 20, additionalArguments: arg, etsInterface, ETS_PLUGIN_ID);
        }
    }

    /// <summary>
    /// These are the values stored in EtsManager.CurrentInterface.
    /// </summary>
    public enum InterfaceType
    {
        Ethernet = 0,
        USB = 1,
    }
}
