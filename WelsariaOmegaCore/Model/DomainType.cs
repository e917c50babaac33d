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
		// The Design screen's zone is a room, its subzone a group of rooms.
		Zone = Room,
		Area,
		AreaGroup,
		AreaPart,
		Line,
		Panel,
		ElectricalDistribution = Panel,
		GroupRooms,
		Group = GroupRooms,
		SubZone = GroupRooms,
		Plant
	}
}
