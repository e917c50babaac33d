// Stands in for the KNX Falcon SDK: progress of a property read or write.
namespace Knx.Falcon
{
	public class OperationProgress
	{
		public int Current { get; set; }
		public double Percentage { get; set; }
		public bool CanBeCanceled { get; set; }
		public bool IsCompleted { get; set; }
	}
}
