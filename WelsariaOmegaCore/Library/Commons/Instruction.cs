namespace Welsaria.Omega.Core.Library.Commons
{
	/// <summary>
	/// Moment of the commissioning a product instruction belongs to.
	/// </summary>
	public enum InstructionType
	{
		ShortReset,
		HardReset,
		CustomStart,
		CustomStop,
		CustomDownload,
		CustomUpload
	}

	/// <summary>
	/// A step the installer does by hand on the product (press a button, set a switch); Order
	/// sorts the steps of one type.
	/// </summary>
	public class Instruction
	{
		public InstructionType Type { get; set; }
		public int Order { get; set; }
		public string Text { get; set; }
	}
}
