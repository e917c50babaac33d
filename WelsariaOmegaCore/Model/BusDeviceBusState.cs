namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Where a bus device stands against what was designed for it, in the order commissioning
	/// moves it: no individual address yet, address written, configuration to download
	/// (DeviceConfigurationNeeded after a design change), configured, checked, tested.
	/// </summary>
	public enum BusDeviceBusState
	{
		NotConfigured,
		Unaddressed = NotConfigured,
		IA_WRITTEN,
		ToConfigure,
		DeviceConfigurationNeeded = ToConfigure,
		Configured,
		InstallationVerification,
		Tested
	}
}
