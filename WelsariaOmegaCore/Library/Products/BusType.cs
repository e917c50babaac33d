namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// Bus a product talks on. Undefined (None) asks for every bus where a filter takes one.
	/// </summary>
	public enum BusType
	{
		None,
		Undefined = None,
		Knx,
		Extension,
		Modbus,
		Enocean,
		KnxFreePolarAndAutoEmission,
		ControlBus,
		Link,
		PowerSupply,
		Specific,
		Controller,
		CommunicationAdapter
	}
}
