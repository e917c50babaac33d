using System;

namespace JaldeMex.Omega.Common.Toolkit.Extension
{
	public static class StringExtensions
	{
		/// <summary>
		/// Contains, ignoring case; a null value contains nothing.
		/// </summary>
		public static bool ContainsIgnoreCase(this string text, string value)
		{
			return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
