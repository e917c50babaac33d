/*
 * Modbus parity choices; the no-parity option is split by stop bit count.
 */
namespace JaldeMex.Omega.Services.Controllers
{
	public enum ModbusParity
	{
		None1StopBit,
		Odd,
		Even,
		None2StopBits
	}
}
