using System.Collections.Generic;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Panel actuators (Optimus) and their extension modules.
	/// </summary>
	public static class OptimusDesigner
	{
		public static List<BusDevice> GetExtensions(BusDevice master)
		{
			return master.GetExtensions();
		}
	}
}
