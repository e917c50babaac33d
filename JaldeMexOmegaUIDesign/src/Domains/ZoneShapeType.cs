/*
 * Lists the outline kinds a zone can take; the core domain stores them as integers.
 */
namespace JaldeMex.Omega.UI.Design.Domains
{
	public enum ZoneShapeType
	{
		/// <summary>
		/// Any stored value other than Polygon reads back as Rectangle.
		/// </summary>
		Rectangle,
		Polygon
	}
}
