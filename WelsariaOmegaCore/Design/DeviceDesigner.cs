using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	public static class DeviceDesigner
	{
		/// <summary>
		/// Position of the device on its floor plan.
		/// </summary>
		public static void SetMap(AbstractDevice device, double x, double y)
		{
			device.X = x;
			device.Y = y;
			device.Save();
		}
	}
}
