/*
 * Loads the user's preferences once and keeps them: Instance reads the file on first use, callers
 * change Infos in place, and Save writes it all back as indented JSON. A missing or unreadable
 * file gives defaults that stay only in memory until Save is called.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using NLog;
using JaldeMex.Omega.AppPreferences.AppSettings.PreferencesSettings;
using JaldeMex.Omega.Configuration;

namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// The user's preferences, kept as Preferences.json in the user data folder. The first access
	/// reads the file; without one the defaults follow the system's culture.
	/// </summary>
	public sealed class Preferences
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private static Preferences instance;

		/// <summary>
		/// Later reads return the same object, so a change to Infos is seen everywhere before it is
		/// saved.
		/// </summary>
		public static Preferences Instance => instance ?? (instance = Load());

		public PreferencesUser Infos { get; private set; }

		private static string FilePath => Path.Combine(ConfigSettings.UserDataFolder, "Preferences.json");

		private Preferences()
		{
		}

		public void Save()
		{
			Directory.CreateDirectory(ConfigSettings.UserDataFolder);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Infos, Formatting.Indented));
		}

		private static Preferences Load()
		{
			PreferencesUser infos = null;
			try
			{
				if (File.Exists(FilePath))
				{
					infos = JsonConvert.DeserializeObject<PreferencesUser>(File.ReadAllText(FilePath));
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "Error while reading preferences {0}, defaults are used.", FilePath);
			}
			if (infos == null)
			{
				string culture = CultureInfo.InstalledUICulture.ToString();
				// With an installed culture of "en-US" the defaults are Language "en-US" and
				// Catalog "International", as the US is no catalog country; "fr-FR" gives "fr-FR"
				// and "FR".
				infos = new PreferencesUser
				{
					Language = Language.GetLanguageFromCulture(culture).ToCulture(),
					Catalog = Country.GetCountryFromCulture(culture).ToCode().ToString(),
					GroupAddressScheme = GroupAddressSchemeEnum.ThreeLevel
				};
			}
			return new Preferences { Infos = infos };
		}
	}
}
