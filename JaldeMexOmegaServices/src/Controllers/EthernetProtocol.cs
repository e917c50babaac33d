/*
 * Whether Ethernet addressing is set as a static IP or by DHCP.
 */
namespace JaldeMex.Omega.Services.Controllers
{
	public enum EthernetProtocol
	{
		StaticIP,
		Dhcp
	}
}
