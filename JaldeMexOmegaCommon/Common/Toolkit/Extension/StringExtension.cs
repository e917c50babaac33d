using System;

namespace JaldeMex.Omega.Common.Toolkit.Extension
{
	public static class StringExtension
	{
		/// <summary>
		/// Whether <paramref name="value"/> occurs in the text, ignoring case. False when either is
		/// null.
		/// </summary>
		public static bool ContainsIgnoreCase(this string text, string value)
		{
			return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
