namespace Welsaria.Omega.Core.Library.ParameterTypes
{
	/// <summary>
	/// Encoding of a parameter's value.
	/// </summary>
	public enum DataFormat
	{
		TwoBytesUnsigned,
		STRING
	}
}
