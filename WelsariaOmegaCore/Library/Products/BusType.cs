namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// Bus a product talks on.
	/// </summary>
	public enum BusType
	{
		None,
		Knx,
		Extension,
		Modbus,
		Enocean,
		KnxFreePolarAndAutoEmission,
		ControlBus,
		Link
	}
}
