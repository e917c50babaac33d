namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A powered load (light, blind, socket ...) placed in a domain.
	/// </summary>
	public class PowerDevice : AbstractDevice
	{
	}
}
