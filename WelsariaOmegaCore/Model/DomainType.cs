namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Kind of a node in the installation's domain tree.
	/// </summary>
	public enum DomainType
	{
		Installation,
		Building,
		Floor,
		Room,
		Zone,
		Area,
		Line,
		Panel,
		ElectricalDistribution = Panel
	}
}
