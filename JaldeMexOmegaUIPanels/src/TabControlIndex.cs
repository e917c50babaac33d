namespace JaldeMex.Omega.UI.Panels
{
	/// <summary>
	/// Index carried by each sub-tab of the panels screen (SubnavigationTabIndex).
	/// </summary>
	public enum TabControlIndex
	{
		ActuatorsTab,
		ControllerTab,
		TopologyTab,
		TopologyMbTab
	}
}
