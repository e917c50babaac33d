namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A powered load (light, blind, socket ...) placed in a domain.
	/// </summary>
	public class PowerDevice : AbstractDevice
	{
		public string ProductId { get; set; }

		/// <summary>
		/// The actuator channel the load is wired to, null while unconnected.
		/// </summary>
		public IFunction ConnectedChannel { get; set; }
	}
}
