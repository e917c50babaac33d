using System.Collections.Generic;

namespace Welsaria.Omega.Core.Library.ParameterTypes
{
	public enum ParameterTypeType
	{
		RangeParameter,
		TextParameter,
		EnumParameter
	}

	/// <summary>
	/// Bounds and encoding of a range parameter.
	/// </summary>
	public class RangeParameter
	{
		public DataFormat Format { get; set; }
		public double Min { get; set; }
		public double Max { get; set; }
	}

	public class ParameterType
	{
		public ParameterTypeType Type { get; set; }
		public RangeParameter RangeParameter { get; set; }

		/// <summary>
		/// The values an enum parameter can take, null for other types.
		/// </summary>
		public List<string> EnumValues { get; set; }
	}

	public class ParameterDefinition
	{
		public string Name { get; set; }
		public bool IsBasic { get; set; }
		public ParameterType Type { get; set; }
	}
}
