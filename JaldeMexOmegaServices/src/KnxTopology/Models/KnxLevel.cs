namespace JaldeMex.Omega.Services.KnxTopology.Models
{
	/// <summary>
	/// The three decreasing level of a KNX topology
	/// </summary>
	public enum KnxLevel	
	{
		/// <summary>
		/// Area is 0 and Segment is 2, matching the decreasing levels.
		/// </summary>
		Area
		, Line
		, Segment
	}
}
