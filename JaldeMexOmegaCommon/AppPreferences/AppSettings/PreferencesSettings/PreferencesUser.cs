namespace JaldeMex.Omega.AppPreferences.AppSettings.PreferencesSettings
{
	/// <summary>
	/// What Preferences.json holds: defaults for new projects and the program's language.
	/// </summary>
	public class PreferencesUser
	{
		public string Language { get; set; }
		public string Catalog { get; set; }
		public int Spares { get; set; }
		public GroupAddressSchemeEnum GroupAddressScheme { get; set; }
		/// <summary>
		/// Older files store the scheme's name here; null once the enum is set.
		/// </summary>
		public string SelectedGrpAddressScheme { get; set; }
		public string CompanyName { get; set; }
		public bool AdvancedParametersEnabled { get; set; }
	}
}
