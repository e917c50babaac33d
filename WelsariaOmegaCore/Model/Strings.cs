namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Group addresses as text, three levels: "main/middle/sub" for main&lt;&lt;11 | middle&lt;&lt;8 | sub.
	/// </summary>
	public static class Strings
	{
		public static string GaToString(int address)
		{
			return (address >> 11) + "/" + ((address >> 8) & 0x07) + "/" + (address & 0xFF);
		}

		public static int StringToGa(string address)
		{
			string[] parts = address.Split('/');
			return (int.Parse(parts[0]) << 11) | (int.Parse(parts[1]) << 8) | int.Parse(parts[2]);
		}
	}
}
