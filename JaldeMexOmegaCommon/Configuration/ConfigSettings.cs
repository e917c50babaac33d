using System;
using System.IO;
using JaldeMex.Omega.AppPreferences.AppSettings;

namespace JaldeMex.Omega.Configuration
{
	/// <summary>
	/// How much the program shows: advanced users also get draft third-party devices.
	/// </summary>
	public enum ApplicationMode
	{
		Standard,
		AdvancedUser
	}

	/// <summary>
	/// Where the program keeps its files. The user's folders (projects, preferences, logs,
	/// third-party devices, ETS) live under the user's application data folder and are made by
	/// CreateFolders at start; the catalog the program ships lives beside the program.
	/// </summary>
	public static class ConfigSettings
	{
		/// <summary>
		/// The program's own key for the data files it encrypts (country catalog, user profile).
		/// </summary>
		public const string GlobalAESKey = "JaldeMex-eConfigure-data-files";

		public const string ETSLogFileName = "ets.log";

		/// <summary>
		/// This build is the electrician's version, not the integrator's.
		/// </summary>
		public static bool IsIntegratorVersion => false;

		/// <summary>
		/// The version of projects saved before the program wrote its version into them.
		/// </summary>
		public static readonly Version DefaultApplicationVersion = new Version(1, 0, 0, 0);

		/// <summary>
		/// Advanced while the user has the advanced parameters of the preferences on.
		/// </summary>
		public static ApplicationMode ApplicationMode => Preferences.Instance.Infos.AdvancedParametersEnabled ? ApplicationMode.AdvancedUser : ApplicationMode.Standard;

		public static string UserDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JaldeMex", "eConfigure");
		public static string OmegaProjectFolderPath => Path.Combine(UserDataFolder, "Projects");
		public static string ThirdPartyDevicesFolderPath => Path.Combine(UserDataFolder, "ThirdPartyDevices");
		public static string ThirdPartyDevicesDraftFolderPath => Path.Combine(ThirdPartyDevicesFolderPath, "Draft");
		public static string ETSFolder => Path.Combine(UserDataFolder, "ETS");

		public static string CatalogFolderPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog");
		public static string CountryCatalogFolderPath => CatalogFolderPath;
		public static string DevicesCatalogFolderPath => Path.Combine(CatalogFolderPath, "Devices");
		public static string LoadsCatalogFolderPath => Path.Combine(CatalogFolderPath, "Loads");

		/// <summary>
		/// Makes the user's folders that are missing.
		/// </summary>
		public static void CreateFolders()
		{
			foreach (string folder in new[] { UserDataFolder, Path.Combine(UserDataFolder, "Logs"), OmegaProjectFolderPath, ThirdPartyDevicesFolderPath, ThirdPartyDevicesDraftFolderPath, ETSFolder })
			{
				Directory.CreateDirectory(folder);
			}
		}
	}
}
