using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Services.KnxTopology
{
	/// <summary>
	/// The KNX lines of the open project's installation.
	/// </summary>
	public static class KnxTopologyManager
	{
		/// <summary>
		/// The open installation's line of that address, made when it has none.
		/// </summary>
		public static Line CreateLine(int lineAddress)
		{
			return LineDesigner.CreateLine(InstallationDesigner.GetInstallation(), lineAddress);
		}
	}
}
