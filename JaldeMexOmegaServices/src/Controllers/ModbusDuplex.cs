/*
 * Whether the Modbus link runs half duplex or full duplex.
 */
namespace JaldeMex.Omega.Services.Controllers
{
	public enum ModbusDuplex
	{
		HalfDuplex,
		FullDuplex
	}
}
