using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JaldeMex.Omega.UI.Design.Domains
{
	/// <summary>
	/// Plane geometry of zone outlines. A collection of 3 or more points is a closed polygon, 2
	/// points a segment, 1 point a point.
	/// </summary>
	public static class DesignZoneHelper
	{
		public static double GetMinX(IEnumerable<Point> points)
		{
			return points.Min(p => p.X);
		}

		public static double GetMaxX(IEnumerable<Point> points)
		{
			return points.Max(p => p.X);
		}

		public static double GetMinY(IEnumerable<Point> points)
		{
			return points.Min(p => p.Y);
		}

		public static double GetMaxY(IEnumerable<Point> points)
		{
			return points.Max(p => p.Y);
		}

		public static double FindDistanceToPointSquared(Point first, Point second)
		{
			double dx = first.X - second.X;
			double dy = first.Y - second.Y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Even-odd test: true when the point lies inside the polygon.
		/// </summary>
		public static bool IsPointInsidePolygone(IEnumerable<Point> polygon, Point point)
		{
			var vertices = polygon.ToList();
			bool inside = false;
			for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
			{
				if ((vertices[i].Y > point.Y) != (vertices[j].Y > point.Y)
					&& point.X < (vertices[j].X - vertices[i].X) * (point.Y - vertices[i].Y) / (vertices[j].Y - vertices[i].Y) + vertices[i].X)
				{
					inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// True when an edge of one outline crosses an edge of the other. Touching at a vertex or
		/// along an edge is not a crossing, so a subzone may share the border of its zone and a
		/// new polygon side may start at the previous vertex.
		/// </summary>
		public static bool PointCollectionsOverlap(IEnumerable<Point> first, IEnumerable<Point> second)
		{
			var firstEdges = GetEdges(first.ToList());
			var secondEdges = GetEdges(second.ToList());
			return firstEdges.Any(a => secondEdges.Any(b => SegmentsCross(a.Item1, a.Item2, b.Item1, b.Item2)));
		}

		/// <summary>
		/// Moves every outline by the displacement.
		/// </summary>
		public static IEnumerable<IList<Point>> MassTranslate(IEnumerable<IEnumerable<Point>> areas, double displacementX, double displacementY)
		{
			return areas.Select(area => (IList<Point>)area.Select(p => new Point(p.X + displacementX, p.Y + displacementY)).ToList()).ToList();
		}

		/// <summary>
		/// True when no area of the first set overlaps an area of the second: no crossing edges and
		/// neither lies inside the other.
		/// </summary>
		public static bool AreAreaSetsEntirelyDisjoint(IEnumerable<IEnumerable<Point>> firstSet, IEnumerable<IEnumerable<Point>> secondSet)
		{
			var seconds = secondSet.Select(a => a.ToList()).Where(a => a.Count > 0).ToList();
			foreach (var first in firstSet.Select(a => a.ToList()).Where(a => a.Count > 0))
			{
				foreach (var second in seconds)
				{
					if (PointCollectionsOverlap(first, second)
						|| first.Any(p => IsPointInsidePolygone(second, p))
						|| second.Any(p => IsPointInsidePolygone(first, p)))
					{
						return false;
					}
				}
			}
			return true;
		}

		private static List<Tuple<Point, Point>> GetEdges(IList<Point> points)
		{
			var edges = new List<Tuple<Point, Point>>();
			if (points.Count == 2)
			{
				edges.Add(Tuple.Create(points[0], points[1]));
			}
			else if (points.Count > 2)
			{
				for (int i = 0; i < points.Count; i++)
				{
					edges.Add(Tuple.Create(points[i], points[(i + 1) % points.Count]));
				}
			}
			return edges;
		}

		/// <summary>
		/// Proper crossing: each segment's ends lie strictly on both sides of the other.
		/// </summary>
		private static bool SegmentsCross(Point a1, Point a2, Point b1, Point b2)
		{
			double d1 = Cross(b1, b2, a1);
			double d2 = Cross(b1, b2, a2);
			double d3 = Cross(a1, a2, b1);
			double d4 = Cross(a1, a2, b2);
			return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
		}

		private static double Cross(Point origin, Point end, Point point)
		{
			return (end.X - origin.X) * (point.Y - origin.Y) - (end.Y - origin.Y) * (point.X - origin.X);
		}
	}
}
