namespace JaldeMex.Omega.UI.Design.Domains
{
	/// <summary>
	/// A zone lies directly on the floor; a subzone lies inside a zone.
	/// </summary>
	public enum ZoneType
	{
		Zone,
		SubZone
	}
}
