namespace JaldeMex.Omega.Services.KnxTopology
{
	/// <summary>
	/// Listing of all different topology available in a KNX system
	/// </summary>
	public enum EnumKnxTopologyType
	{
		/// <summary>
		/// Numbered by declaration order; inserting a member shifts the ones after it.
		/// </summary>
		TpBackbone
		, IpBackbone
		, IpMainLine
	}
}
