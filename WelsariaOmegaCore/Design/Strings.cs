using System;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Text forms of KNX group addresses: three levels, main/middle/sub (main&lt;&lt;11 | middle&lt;&lt;8 | sub).
	/// </summary>
	public static class Strings
	{
		public static string GaToString(int address)
		{
			return ((address >> 11) & 0x1F) + "/" + ((address >> 8) & 0x07) + "/" + (address & 0xFF);
		}

		/// <summary>
		/// Throws FormatException on text that is not main/middle/sub.
		/// </summary>
		public static int StringToGa(string address)
		{
			string[] parts = (address ?? string.Empty).Split('/');
			if (parts.Length != 3)
			{
				throw new FormatException("Not a group address: " + address);
			}
			return (int.Parse(parts[0]) << 11) | (int.Parse(parts[1]) << 8) | int.Parse(parts[2]);
		}
	}
}
