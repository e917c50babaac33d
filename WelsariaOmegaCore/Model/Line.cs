namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A KNX line: a domain whose Address holds area and line as (area &lt;&lt; 4) | line.
	/// </summary>
	public class Line : Domain
	{
		public int Address { get; set; }

		public Line()
		{
			DomainType = DomainType.Line;
		}
	}
}
