/*
 * Configuration and connection states that a tracked device can report.
 */
namespace JaldeMex.Omega.Services.Tracking.Models
{
	public enum DeviceState
	{
		Configured,
		NotConfigured,
		Connected,
		NotConnected
	}
}
