using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Role of a function: ObjectInput sends commands (a push button's object), Channel and Power
	/// are commanded (an actuator output, a load).
	/// </summary>
	public enum FunctionType
	{
		Undefined,
		ProgramCommon,
		ObjectInput,
		Channel,
		Power,
		Bus
	}

	/// <summary>
	/// A function of a device that links join; Dpt is the KNX datapoint type it speaks ("1.001").
	/// </summary>
	public interface IFunction
	{
		int Id { get; }
		string Name { get; }
		FunctionType FunctionType { get; }
		string Dpt { get; }
		AbstractDevice Device { get; }
		IEnumerable<BusParameter> GetParameters(bool onlyVisible);
	}

	[JsonObject(IsReference = true)]
	public class BusFunction : IFunction
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public FunctionType FunctionType { get; set; }
		public string Dpt { get; set; }
		public AbstractDevice Device { get; set; }
		public List<BusParameter> Parameters { get; set; } = new List<BusParameter>();

		public IEnumerable<BusParameter> GetParameters(bool onlyVisible)
		{
			return onlyVisible ? Parameters.Where(p => p.IsVisible) : Parameters;
		}
	}
}
