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
		Storey = Floor,
		Level = Floor,
		Room,
		Zone,
		SubZone,
		Area,
		AreaGroup,
		AreaPart,
		Line,
		Panel,
		ElectricalDistribution = Panel,
		GroupRooms,
		Group = GroupRooms,
		Plant
	}
}
