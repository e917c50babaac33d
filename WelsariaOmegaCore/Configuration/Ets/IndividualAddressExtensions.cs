/*
 * Converts dotted individual addresses to and from the 16-bit form: area in the top 4 bits, line
 * in the next 4, device in the low 8.
 */
namespace Welsaria.Omega.Core.Configuration.Ets
{
    public static class IndividualAddressExtensions
    {
        /// <summary>
        /// "area.line.device" as the 16-bit number ETS uses: "1.1.5" gives 0x1105.
        /// </summary>
        public static int StringToIa(this string address)
        {
            string[] parts = address.Split('.');
            return (int.Parse(parts[0]) << 12) | (int.Parse(parts[1]) << 8) | int.Parse(parts[2]);
        }

        internal static string IaToString(int address)
        {
            // 0x1105 gives "1.1.5".
            return (address >> 12) + "." + ((address >> 8) & 0x0F) + "." + (address & 0xFF);
        }
    }
}
