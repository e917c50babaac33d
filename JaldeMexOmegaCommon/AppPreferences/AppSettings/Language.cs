using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// A language the program is shown in, with its culture name.
	/// </summary>
	public sealed class Language
	{
		public static readonly Language English = new Language("English", "en-US");
		public static readonly Language French = new Language("Français", "fr-FR");
		public static readonly Language German = new Language("Deutsch", "de-DE");
		public static readonly Language Italian = new Language("Italiano", "it-IT");
		public static readonly Language Spanish = new Language("Español", "es-ES");
		public static readonly Language Swedish = new Language("Svenska", "sv-SE");

		private static readonly List<Language> languages = new List<Language> { English, French, German, Italian, Spanish, Swedish };

		private readonly string name;
		private readonly string culture;

		private Language(string name, string culture)
		{
			this.name = name;
			this.culture = culture;
		}

		public override string ToString()
		{
			return name;
		}

		public string ToCulture()
		{
			return culture;
		}

		public static List<Language> GetLanguages()
		{
			return languages;
		}

		/// <summary>
		/// The language of the culture ("fr-CA" gives French by its language part); English when
		/// none fits.
		/// </summary>
		public static Language GetLanguageFromCulture(string culture)
		{
			if (string.IsNullOrEmpty(culture))
			{
				return English;
			}
			return languages.FirstOrDefault(l => l.culture == culture)
				?? languages.FirstOrDefault(l => l.culture.Substring(0, 2) == culture.Substring(0, System.Math.Min(2, culture.Length)))
				?? English;
		}
	}
}
