namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Kind of device asked for by Installation.GetDevices; All gives every device.
	/// </summary>
	public enum DeviceType
	{
		All,
		Bus,
		BusDevice = Bus,
		Load,
		PowerDevice = Load
	}
}
