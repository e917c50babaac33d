/*
 * Kinds of device that can appear in a KNX topology.
 */
namespace JaldeMex.Omega.Services.KnxTopology.Models
{
	public enum KnxDeviceType
	{
		Device
		, Actuator 
		, PowerSupply
		, Coupler
		, Repeater
		, Router
	}
}
