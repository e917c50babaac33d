namespace Welsaria.Omega.Core.Design
{
	public static class LineDesigner
	{
		/// <summary>
		/// "area.line" of a line address (area &lt;&lt; 4 | line).
		/// </summary>
		public static string AddressToString(int lineAddress)
		{
			return (lineAddress >> 4) + "." + (lineAddress & 0x0F);
		}
	}
}
