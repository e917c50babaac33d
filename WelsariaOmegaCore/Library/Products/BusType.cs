namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// Bus a product talks on. Undefined (None, NonDefine) asks for every bus where a filter takes
	/// one. Optimus are the panel's (DIN) KNX actuators, Extension their extension modules. The controller
	/// is Specific, which its callers also name Controller, Ethernet, IP and TPUART.
	/// </summary>
	public enum BusType
	{
		None,
		Undefined = None,
		NonDefine = None,
		Knx,
		KNX = Knx,
		KnxTp = Knx,
		Extension,
		Modbus,
		MODBUS = Modbus,
		Enocean,
		KnxFreePolarAndAutoEmission,
		ControlBus,
		Link,
		PowerSupply,
		Specific,
		Controller = Specific,
		Ethernet = Specific,
		IP = Specific,
		TPUART = Specific,
		CommunicationAdapter,
		Optimus,
		Light,
		KnxIp,
		KnxNetIp = KnxIp,
		KnxRf,
		OPC,
		Other
	}
}
