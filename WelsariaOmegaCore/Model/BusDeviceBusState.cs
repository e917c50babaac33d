namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Where a bus device stands against what was designed for it.
	/// </summary>
	public enum BusDeviceBusState
	{
		NotConfigured,
		ToConfigure,
		Configured
	}
}
