using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// The frame around the items of an inserted solution. The user moves and resizes the frame
	/// (X, Y, Width, Height in plan units, kept on the plan of BackWidth x BackHeight); ApplyResize
	/// then moves and scales the items from the frame they had (UpdateRectangle) to the new one.
	/// </summary>
	public class SelectionResizeViewModel : NotifyPropertyChangedBase
	{
		private const double MinimumSize = 10;

		private double x;
		private double y;
		private double width;
		private double height;
		private double originalX;
		private double originalY;
		private double originalWidth;
		private double originalHeight;

		public List<SelectableItem> Items { get; set; }

		public DesignOptions DesignOptions { get; set; }

		/// <summary>
		/// Size of the floor plan in plan units.
		/// </summary>
		public double BackWidth { get; set; }

		public double BackHeight { get; set; }

		public double X
		{
			get { return x; }
			set { x = Math.Max(0, Math.Min(value, BackWidth - width)); OnPropertyChanged("X"); }
		}

		public double Y
		{
			get { return y; }
			set { y = Math.Max(0, Math.Min(value, BackHeight - height)); OnPropertyChanged("Y"); }
		}

		public double Width
		{
			get { return width; }
			set { width = Math.Max(MinimumSize, Math.Min(value, BackWidth - x)); OnPropertyChanged("Width"); }
		}

		public double Height
		{
			get { return height; }
			set { height = Math.Max(MinimumSize, Math.Min(value, BackHeight - y)); OnPropertyChanged("Height"); }
		}

		/// <summary>
		/// Sets the frame to the bounds of the items: zone outlines, product icons (their displayed
		/// size taken back to plan units) and link nodes.
		/// </summary>
		public void UpdateRectangle()
		{
			var zoom = DesignOptions?.Zoom ?? 1.0;
			var points = new List<Point>();
			foreach (var item in Items ?? new List<SelectableItem>())
			{
				if (item is ZoneViewModel zone)
				{
					points.AddRange(zone.Points);
				}
				else
				{
					double halfWidth = item.DisplayWidth / zoom / 2;
					double halfHeight = item.DisplayHeight / zoom / 2;
					points.Add(new Point(item.X - halfWidth, item.Y - halfHeight));
					points.Add(new Point(item.X + halfWidth, item.Y + halfHeight));
				}
			}
			if (!points.Any())
			{
				return;
			}
			originalX = x = points.Min(p => p.X);
			originalY = y = points.Min(p => p.Y);
			originalWidth = width = Math.Max(MinimumSize, points.Max(p => p.X) - x);
			originalHeight = height = Math.Max(MinimumSize, points.Max(p => p.Y) - y);
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// Moves and scales the items from the frame UpdateRectangle took to the current one: zones
		/// first (zones before subzones, so a subzone lands in its moved parent), then products,
		/// which the floor re-parents to the zone they land in, then link nodes.
		/// </summary>
		public void ApplyResize(FloorViewModel floor)
		{
			if (Items == null || floor == null)
			{
				return;
			}
			foreach (var zone in Items.OfType<ZoneViewModel>().OrderBy(z => z.Type == ZoneType.SubZone ? 1 : 0).ToList())
			{
				if (zone.ShapeType == ZoneShapeType.Rectangle)
				{
					var topLeft = Transform(new Point(zone.X, zone.Y));
					var bottomRight = Transform(new Point(zone.X + zone.Width, zone.Y + zone.Height));
					floor.ResizeZoneIfPossible(zone, topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
				}
				else
				{
					floor.ResizeZoneIfPossible(zone, zone.Points.Select(Transform).ToList());
				}
			}
			foreach (var product in Items.OfType<ProductViewModel>().ToList())
			{
				var position = Transform(new Point(product.X, product.Y));
				floor.MoveDevice(product, position.X, position.Y);
			}
			foreach (var link in Items.OfType<LinkViewModel>())
			{
				var position = Transform(new Point(link.X, link.Y));
				link.X = position.X;
				link.Y = position.Y;
				link.SaveCoordinates(floor.Floor);
			}
		}

		private Point Transform(Point point)
		{
			double scaleX = originalWidth > 0 ? width / originalWidth : 1;
			double scaleY = originalHeight > 0 ? height / originalHeight : 1;
			return new Point(x + (point.X - originalX) * scaleX, y + (point.Y - originalY) * scaleY);
		}
	}
}
