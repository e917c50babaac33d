using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// Catalog code; the project stores its name as text ("FR", "International").
	/// </summary>
	public enum CountryCode
	{
		International,
		FR,
		DE,
		IT,
		ES,
		SE,
		BE,
		Switzerland
	}

	public enum CountryEnum
	{
		Undefined,
		All,
		Belgium,
		France,
		Germany,
		Italy,
		Spain,
		Sweden
	}

	/// <summary>
	/// A country a customer is in and whose catalog can be used. Lookups return the shared
	/// instances below, so they can be compared by reference.
	/// </summary>
	public sealed class Country
	{
		public static readonly Country Undefined = new Country(CountryEnum.Undefined, CountryCode.International, "-");
		public static readonly Country All = new Country(CountryEnum.All, CountryCode.International, "International");
		public static readonly Country Belgium = new Country(CountryEnum.Belgium, CountryCode.BE, "Belgium");
		public static readonly Country France = new Country(CountryEnum.France, CountryCode.FR, "France");
		public static readonly Country Germany = new Country(CountryEnum.Germany, CountryCode.DE, "Germany");
		public static readonly Country Italy = new Country(CountryEnum.Italy, CountryCode.IT, "Italy");
		public static readonly Country Spain = new Country(CountryEnum.Spain, CountryCode.ES, "Spain");
		public static readonly Country Sweden = new Country(CountryEnum.Sweden, CountryCode.SE, "Sweden");

		/// <summary>
		/// In the order older projects stored as an index.
		/// </summary>
		private static readonly List<Country> customerCountries = new List<Country> { All, Belgium, France, Germany, Italy, Spain, Sweden };
		private static readonly List<Country> catalogCountries = new List<Country> { All, France, Germany, Italy, Spain, Sweden };

		private readonly CountryEnum country;
		private readonly CountryCode code;
		private readonly string name;

		private Country(CountryEnum country, CountryCode code, string name)
		{
			this.country = country;
			this.code = code;
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}

		public CountryCode ToCode()
		{
			return code;
		}

		public CountryEnum ToEnum()
		{
			return country;
		}

		public static List<Country> GetCustomerCountries()
		{
			return customerCountries;
		}

		public static List<Country> GetCatalogCountries()
		{
			return catalogCountries;
		}

		/// <summary>
		/// Throws ArgumentException for a code no country has.
		/// </summary>
		public static Country GetCountryByCode(string code)
		{
			Country result = customerCountries.FirstOrDefault(c => c.code.ToString() == code);
			if (result == null)
			{
				throw new ArgumentException("Unknown catalog code: " + code, nameof(code));
			}
			return result;
		}

		public static Country GetCountryByEnum(CountryEnum countryEnum)
		{
			return customerCountries.FirstOrDefault(c => c.country == countryEnum) ?? Undefined;
		}

		public static Country GetCountryFromOldIndex(int index)
		{
			return index >= 0 && index < customerCountries.Count ? customerCountries[index] : Undefined;
		}

		/// <summary>
		/// The catalog country of the culture's region ("fr-FR" gives France), else All.
		/// </summary>
		public static Country GetCountryFromCulture(string culture)
		{
			try
			{
				string region = new RegionInfo(new CultureInfo(culture).Name).TwoLetterISORegionName;
				return catalogCountries.FirstOrDefault(c => c.code.ToString() == region) ?? All;
			}
			catch (ArgumentException)
			{
				return All;
			}
		}
	}
}
