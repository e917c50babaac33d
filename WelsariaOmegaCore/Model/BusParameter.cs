using Welsaria.Omega.Core.Library.ParameterTypes;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A parameter of a function: its value as text and the definition that gives its type.
	/// </summary>
	public class BusParameter
	{
		public string Id { get; set; }
		public string Value { get; set; }
		public bool IsVisible { get; set; } = true;
		public ParameterDefinition Definition { get; set; } = new ParameterDefinition();
	}
}
