using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A polygon zone: when selected, a handle on each vertex moves it; releasing a handle raises
	/// ZoneResized with all the vertices in plan units. The view decides whether the new shape is
	/// allowed; the outline is redrawn from the view model either way.
	/// </summary>
	public class ZonePolyControl : ZoneInteractiveControl
	{
		public static readonly RoutedEvent ZoneResizedEvent = EventManager.RegisterRoutedEvent("ZonePolyResized", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZonePolyControl));

		private const double HandleSize = 10;

		private readonly List<Thumb> handles = new List<Thumb>();
		private List<Point> preview;

		public override void Redraw()
		{
			base.Redraw();
			foreach (var handle in handles)
			{
				Root.Children.Remove(handle);
			}
			handles.Clear();
			var zone = Zone;
			if (zone == null || !zone.IsSelected)
			{
				return;
			}
			for (int i = 0; i < zone.Points.Count; i++)
			{
				int vertex = i;
				var handle = new Thumb { Width = HandleSize, Height = HandleSize, Background = Brushes.White, BorderBrush = Brushes.SteelBlue, Cursor = System.Windows.Input.Cursors.SizeAll };
				handle.DragStarted += (s, e) => preview = new List<Point>(Zone.Points);
				handle.DragDelta += (s, e) => MoveVertex(vertex, e.HorizontalChange / Zoom, e.VerticalChange / Zoom);
				handle.DragCompleted += (s, e) => CompleteResize();
				PlaceHandle(handle, zone.Points[i]);
				handles.Add(handle);
				Root.Children.Add(handle);
			}
		}

		private void PlaceHandle(Thumb handle, Point planPoint)
		{
			Canvas.SetLeft(handle, planPoint.X * Zoom - HandleSize / 2);
			Canvas.SetTop(handle, planPoint.Y * Zoom - HandleSize / 2);
		}

		private void MoveVertex(int vertex, double dx, double dy)
		{
			preview[vertex] = new Point(preview[vertex].X + dx, preview[vertex].Y + dy);
			DrawOutline(preview);
			PlaceHandle(handles[vertex], preview[vertex]);
		}

		private void CompleteResize()
		{
			var points = preview;
			preview = null;
			RaiseEvent(new ZonePolyResizedEventArgs(points, this, ZoneResizedEvent));
			Redraw();
		}
	}
}
