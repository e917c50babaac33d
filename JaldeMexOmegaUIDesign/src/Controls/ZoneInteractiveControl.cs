using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using JaldeMex.Omega.UI.Design.Domains;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A zone on the plan. The control sits at (0,0) of its canvas and draws the zone's outline in
	/// floor coordinates (plan units times Zoom), with canvases for its subzones and products on
	/// top. A press on the zone raises ZoneClicked; dragging a selected zone raises ZoneMove while
	/// it moves and ZoneMoved (the displacement in plan units) when it is released.
	/// </summary>
	public class ZoneInteractiveControl : UserControl
	{
		public static readonly RoutedEvent ZoneClickedEvent = EventManager.RegisterRoutedEvent("ZoneClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoneInteractiveControl));

		public static readonly RoutedEvent ZoneMoveEvent = EventManager.RegisterRoutedEvent("ZoneMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoneInteractiveControl));

		public static readonly RoutedEvent ZoneMovedEvent = EventManager.RegisterRoutedEvent("ZoneMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoneInteractiveControl));

		private readonly Polygon outline;
		private readonly TextBlock nameDisplay;
		private readonly TranslateTransform dragTransform = new TranslateTransform();
		private DesignOptions designOptions;
		private Point? dragStart;

		public ZoneInteractiveControl()
		{
			Root = new Canvas();
			outline = new Polygon
			{
				Stroke = Brushes.SteelBlue,
				StrokeThickness = 2,
				Fill = new SolidColorBrush(Color.FromArgb(0x20, 0x46, 0x82, 0xB4))
			};
			nameDisplay = new TextBlock { IsHitTestVisible = false };
			var subZones = new ZoneCanvas();
			subZones.SetBinding(ZoneCanvas.ItemsProperty, new Binding("SubZones"));
			var products = new ProductCanvas();
			products.SetBinding(ProductCanvas.ItemsProperty, new Binding("Products"));
			Root.Children.Add(outline);
			Root.Children.Add(nameDisplay);
			Root.Children.Add(subZones);
			Root.Children.Add(products);
			Root.RenderTransform = dragTransform;
			Content = Root;

			outline.MouseLeftButtonDown += Outline_MouseLeftButtonDown;
			outline.MouseMove += Outline_MouseMove;
			outline.MouseLeftButtonUp += Outline_MouseLeftButtonUp;
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		/// <summary>
		/// The canvas the outline, the resize handles of the subclasses and the inner canvases are
		/// drawn in.
		/// </summary>
		protected Canvas Root { get; }

		protected ZoneViewModel Zone => DataContext as ZoneViewModel;

		protected double Zoom => DesignView.GetDesignOptions(this)?.Zoom ?? 1.0;

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			designOptions = DesignView.GetDesignOptions(this);
			if (designOptions != null)
			{
				designOptions.ZoomChanged += OnZoomChanged;
				designOptions.ShowNamesChanged += OnZoomChanged;
			}
			Redraw();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (designOptions != null)
			{
				designOptions.ZoomChanged -= OnZoomChanged;
				designOptions.ShowNamesChanged -= OnZoomChanged;
				designOptions = null;
			}
		}

		private void OnZoomChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Redraw();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is ZoneViewModel oldZone)
			{
				oldZone.PropertyChanged -= OnZonePropertyChanged;
			}
			if (e.NewValue is ZoneViewModel newZone)
			{
				newZone.PropertyChanged += OnZonePropertyChanged;
			}
			Redraw();
		}

		private void OnZonePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The canvas redraws on Points, bounds, name and selection changes; anything else
			// leaves the outline as it is.
			switch (e.PropertyName)
			{
				case "":
				case "Points":
				case "X":
				case "Y":
				case "Width":
				case "Height":
				case "Name":
				case "ShowName":
				case "IsSelected":
					Redraw();
					break;
			}
		}

		/// <summary>
		/// Draws the outline and the name from the view model at the current zoom.
		/// </summary>
		public virtual void Redraw()
		{
			var zone = Zone;
			if (zone == null)
			{
				outline.Points = new PointCollection();
				nameDisplay.Text = string.Empty;
				return;
			}
			var zoom = Zoom;
			DrawOutline(zone.Points);
			outline.StrokeThickness = zone.IsSelected ? 4 : 2;
			nameDisplay.Text = zone.ShowName ? zone.Name : string.Empty;
			Canvas.SetLeft(nameDisplay, zone.X * zoom + 4);
			Canvas.SetTop(nameDisplay, zone.Y * zoom + 2);
		}

		/// <summary>
		/// Draws the outline through the given points (plan units); the resize handles of the
		/// subclasses use it to preview a new shape.
		/// </summary>
		protected void DrawOutline(System.Collections.Generic.IEnumerable<Point> planPoints)
		{
			var zoom = Zoom;
			outline.Points = new PointCollection(planPoints.Select(p => new Point(p.X * zoom, p.Y * zoom)));
		}

		private void Outline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			RaiseEvent(new ZoneClickedEventArgs(Zone, this, ZoneClickedEvent));
			var options = DesignView.GetDesignOptions(this);
			// Drawing needs the press on the canvas below, and scenes and solutions move nothing.
			if (options == null || options.CanDraw || options.SceneMode || options.SolutionMode || Zone == null || !Zone.IsSelected)
			{
				return;
			}
			dragStart = e.GetPosition(Parent as IInputElement ?? this);
			outline.CaptureMouse();
			e.Handled = true;
		}

		private void Outline_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragStart == null)
			{
				return;
			}
			var position = e.GetPosition(Parent as IInputElement ?? this);
			dragTransform.X = position.X - dragStart.Value.X;
			dragTransform.Y = position.Y - dragStart.Value.Y;
			RaiseEvent(new RoutedEventArgs(ZoneMoveEvent, this));
		}

		private void Outline_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (dragStart == null)
			{
				return;
			}
			var position = e.GetPosition(Parent as IInputElement ?? this);
			double moveX = (position.X - dragStart.Value.X) / Zoom;
			double moveY = (position.Y - dragStart.Value.Y) / Zoom;
			dragStart = null;
			outline.ReleaseMouseCapture();
			dragTransform.X = 0;
			dragTransform.Y = 0;
			e.Handled = true;
			if (Math.Abs(moveX) > 0 || Math.Abs(moveY) > 0)
			{
				RaiseEvent(new ZoneMovedEventArgs(moveX, moveY, this, ZoneMovedEvent));
			}
		}
	}
}
