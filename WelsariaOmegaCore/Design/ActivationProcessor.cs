using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Gathers parameter changes of one device (bus device or load) and applies them together.
	/// </summary>
	public class ActivationProcessor
	{
		public AbstractDevice Device { get; }

		public ActivationProcessor(BusDevice device)
		{
			Device = device;
		}

		public ActivationProcessor(PowerDevice device)
		{
			Device = device;
		}
	}
}
