using System;
using System.Windows;

namespace JaldeMex.Omega.UI.Design.Geometry
{
	public static class GeometryHelper
	{
		/// <summary>
		/// Straightens a polygon side drawn with Shift held: the end is moved onto the nearest
		/// horizontal, vertical or 45° line through the start.
		/// </summary>
		public static Point StraigthLineForPolygon(Point start, Point end)
		{
			double dx = end.X - start.X;
			double dy = end.Y - start.Y;
			double angle = Math.Atan2(dy, dx);
			double snapped = Math.Round(angle / (Math.PI / 4)) * (Math.PI / 4);
			double length = Math.Sqrt(dx * dx + dy * dy);

			// Projects the cursor onto the snapped direction, so the side keeps the cursor's reach.
			double projected = length * Math.Cos(angle - snapped);
			return new Point(start.X + projected * Math.Cos(snapped), start.Y + projected * Math.Sin(snapped));
		}
	}
}
