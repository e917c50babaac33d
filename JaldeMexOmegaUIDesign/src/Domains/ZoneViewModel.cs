using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Domains
{
	/// <summary>
	/// View model of a zone or subzone domain. A rectangle is held by X, Y (top-left), Width and
	/// Height, a polygon by its vertices; Points always holds the outline in plan units (a
	/// rectangle's four corners clockwise from the top-left after UpdatePointsCollection). The
	/// shape is stored on the core domain.
	/// </summary>
	public class ZoneViewModel : SelectableItem, IDisposable
	{
		private string name;
		private double width;
		private double height;
		private bool showName;
		private ZoneShapeType shapeType;
		private ZoneType type;
		private ZoneViewModel parentZone;

		public ZoneViewModel()
		{
			Points = new ObservableCollection<Point>();
			SubZones = new ObservableCollection<ZoneViewModel>();
			Products = new ObservableCollection<ProductViewModel>();
		}

		/// <summary>
		/// Builds the view model of a zone read from the core, with its stored shape and the
		/// products placed in it.
		/// </summary>
		public ZoneViewModel(Domain zone) : this()
		{
			Zone = zone;
			Id = zone.Id;
			name = zone.Name;
			type = zone.DomainType == DomainType.SubZone ? ZoneType.SubZone : ZoneType.Zone;
			shapeType = zone.ZoneShape == (int)ZoneShapeType.Polygon ? ZoneShapeType.Polygon : ZoneShapeType.Rectangle;
			X = zone.X;
			Y = zone.Y;
			width = zone.Width;
			height = zone.Height;
			if (shapeType == ZoneShapeType.Polygon && zone.Points != null)
			{
				Points = new ObservableCollection<Point>(zone.Points.Select(p => new Point(p[0], p[1])));
			}
			UpdatePointsCollection(false);
		}

		public int Id { get; set; }

		public Domain Zone { get; set; }

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public double Width
		{
			get { return width; }
			set
			{
				if (width != value)
				{
					width = value;
					OnPropertyChanged("Width");
				}
			}
		}

		public double Height
		{
			get { return height; }
			set
			{
				if (height != value)
				{
					height = value;
					OnPropertyChanged("Height");
				}
			}
		}

		public bool ShowName
		{
			get { return showName; }
			set
			{
				if (showName != value)
				{
					showName = value;
					OnPropertyChanged("ShowName");
					foreach (var subZone in SubZones)
					{
						subZone.ShowName = value;
					}
				}
			}
		}

		public ZoneShapeType ShapeType
		{
			get { return shapeType; }
			set
			{
				if (shapeType != value)
				{
					shapeType = value;
					OnPropertyChanged("ShapeType");
				}
			}
		}

		public ZoneType Type
		{
			get { return type; }
			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged("Type");
				}
			}
		}

		/// <summary>
		/// The zone holding this subzone; null for a floor-level zone.
		/// </summary>
		public ZoneViewModel ParentZone
		{
			get { return parentZone; }
			set
			{
				parentZone = value;
				Type = value == null ? ZoneType.Zone : ZoneType.SubZone;
				OnPropertyChanged("ParentZone");
			}
		}

		/// <summary>
		/// Outline in plan units.
		/// </summary>
		public ObservableCollection<Point> Points { get; private set; }

		public ObservableCollection<ZoneViewModel> SubZones { get; private set; }

		public ObservableCollection<ProductViewModel> Products { get; private set; }

		/// <summary>
		/// Replaces the vertices of a polygon zone; X and Y follow the top-left of its bounds.
		/// </summary>
		public void SetPoints(IList<Point> points)
		{
			Points = new ObservableCollection<Point>(points);
		}

		/// <summary>
		/// Rebuilds the outline of a rectangle from X, Y, Width and Height (a polygon keeps its
		/// vertices and takes their bounds), tells the view the outline changed and stores the
		/// shape in the core.
		/// </summary>
		public void UpdatePointsCollection()
		{
			UpdatePointsCollection(true);
		}

		private void UpdatePointsCollection(bool save)
		{
			if (ShapeType == ZoneShapeType.Rectangle)
			{
				Points = new ObservableCollection<Point>
				{
					new Point(X, Y),
					new Point(X + Width, Y),
					new Point(X + Width, Y + Height),
					new Point(X, Y + Height)
				};
			}
			else if (Points.Any())
			{
				X = DesignZoneHelper.GetMinX(Points);
				Y = DesignZoneHelper.GetMinY(Points);
				Width = DesignZoneHelper.GetMaxX(Points) - X;
				Height = DesignZoneHelper.GetMaxY(Points) - Y;
			}
			OnPropertyChanged("Points");
			if (save)
			{
				SaveCoordinates();
			}
		}

		/// <summary>
		/// Writes the shape (kind, bounds and vertices) to the core zone.
		/// </summary>
		public override void SaveCoordinates(Domain domain = null)
		{
			if (Zone == null)
			{
				return;
			}
			Zone.ZoneShape = (int)ShapeType;
			Zone.X = X;
			Zone.Y = Y;
			Zone.Width = Width;
			Zone.Height = Height;
			Zone.Points = Points.Select(p => new[] { p.X, p.Y }).ToList();
		}

		/// <summary>
		/// Renames the zone here and in the core.
		/// </summary>
		public void UpdateAndSaveName(string newName)
		{
			Name = newName;
			if (Zone != null)
			{
				Zone.Name = newName;
			}
		}

		/// <summary>
		/// Rebuilds Products from the bus and power devices of the core zone (not of its subzones,
		/// which load their own).
		/// </summary>
		public void UpdateZone(FloorViewModel floor, bool isEyeChecked)
		{
			Products.Clear();
			if (Zone == null)
			{
				return;
			}
			foreach (var busDevice in Zone.GetBusDevices().Where(d => d.Domain == Zone))
			{
				var product = new ProductViewModel { ShowName = floor.ShowNames, Parent = this };
				product.UpdateProductFromCore(busDevice, OmegaProduct.ProductType.DeviceProduct, floor.Floor, isEyeChecked);
				Products.Add(product);
			}
			foreach (var powerDevice in Zone.GetPowerDevices().Where(d => d.Domain == Zone))
			{
				var product = new ProductViewModel { ShowName = floor.ShowNames, Parent = this };
				product.UpdateProductFromCore(powerDevice, OmegaProduct.ProductType.LoadProduct, floor.Floor, isEyeChecked);
				Products.Add(product);
			}
		}

		/// <summary>
		/// Takes a product out of the zone's products (the core device is moved or deleted by the
		/// floor).
		/// </summary>
		public void RemoveDevice(ProductViewModel device)
		{
			Products.Remove(device);
		}

		public void Dispose()
		{
			foreach (var subZone in SubZones)
			{
				subZone.Dispose();
			}
			SubZones.Clear();
			Products.Clear();
		}
	}
}
