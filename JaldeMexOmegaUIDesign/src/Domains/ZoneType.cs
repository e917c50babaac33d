namespace JaldeMex.Omega.UI.Design.Domains
{
	/// <summary>
	/// A zone lies directly on the floor; a subzone lies inside a zone; a zone not yet placed is
	/// neither.
	/// </summary>
	public enum ZoneType
	{
		None,
		Zone,
		SubZone
	}
}
