using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using NLog;
using NLog.Config;
using NLog.Targets;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using Welsaria.Omega.Core.Library.Catalog;

namespace JaldeMex.Omega
{
	/// <summary>
	/// The program's start: makes the user's folders, writes the log there, takes the language of
	/// the preferences, loads the catalog it ships, then opens the main window. Unhandled exceptions
	/// go to the crash handler.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			// An exception nothing else caught is logged and shown, and the project it broke closed.
			DispatcherUnhandledException += (sender, args) =>
			{
				KnxLiteCrashExceptionHandler.Standalone_HandleException(args.Exception);
				args.Handled = true;
			};
			ConfigSettings.CreateFolders();
			var configuration = new LoggingConfiguration();
			var file = new FileTarget("file") { FileName = Path.Combine(ConfigSettings.UserDataFolder, "Logs", "eConfigureLogs.txt") };
			configuration.AddRule(LogLevel.Info, LogLevel.Fatal, file);
			LogManager.Configuration = configuration;
			string language = Preferences.Instance.Infos.Language;
			if (!string.IsNullOrEmpty(language))
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
			}
			LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
			LibraryManager.LoadGlobalLibraries(ConfigSettings.LoadsCatalogFolderPath);
			base.OnStartup(e);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// The ETS the program started in the background ends with it.
			EtsManager.Instance.KillETS();
			base.OnExit(e);
		}
	}
}
