using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A rectangle zone: when selected, a handle on each corner resizes it; releasing a handle
	/// raises ZoneResized with the new bounds in plan units. The view decides whether the resize is
	/// allowed; the outline is redrawn from the view model either way.
	/// </summary>
	public class ZoneRectControl : ZoneInteractiveControl
	{
		public static readonly RoutedEvent ZoneResizedEvent = EventManager.RegisterRoutedEvent("ZoneRectResized", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoneRectControl));

		private const double HandleSize = 10;

		// Corners clockwise from the top-left, the order of ZoneViewModel.Points.
		private readonly Thumb[] handles = new Thumb[4];
		private double left, top, right, bottom;

		public ZoneRectControl()
		{
			for (int i = 0; i < handles.Length; i++)
			{
				int corner = i;
				var handle = new Thumb { Width = HandleSize, Height = HandleSize, Background = Brushes.White, BorderBrush = Brushes.SteelBlue, Cursor = System.Windows.Input.Cursors.SizeAll };
				handle.DragStarted += (s, e) => StartResize();
				handle.DragDelta += (s, e) => ResizeCorner(corner, e.HorizontalChange / Zoom, e.VerticalChange / Zoom);
				handle.DragCompleted += (s, e) => CompleteResize();
				handles[i] = handle;
				Root.Children.Add(handle);
			}
		}

		public override void Redraw()
		{
			base.Redraw();
			var zone = Zone;
			bool show = zone != null && zone.IsSelected;
			for (int i = 0; i < handles.Length; i++)
			{
				handles[i].Visibility = show ? Visibility.Visible : Visibility.Collapsed;
				if (show && zone.Points.Count == 4)
				{
					PlaceHandle(handles[i], zone.Points[i]);
				}
			}
		}

		private void PlaceHandle(Thumb handle, Point planPoint)
		{
			Canvas.SetLeft(handle, planPoint.X * Zoom - HandleSize / 2);
			Canvas.SetTop(handle, planPoint.Y * Zoom - HandleSize / 2);
		}

		private void StartResize()
		{
			left = Zone.X;
			top = Zone.Y;
			right = Zone.X + Zone.Width;
			bottom = Zone.Y + Zone.Height;
		}

		private void ResizeCorner(int corner, double dx, double dy)
		{
			// Corner 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left.
			if (corner == 0 || corner == 3) left += dx; else right += dx;
			if (corner == 0 || corner == 1) top += dy; else bottom += dy;
			var preview = Corners();
			DrawOutline(preview);
			for (int i = 0; i < handles.Length; i++)
			{
				PlaceHandle(handles[i], preview[i]);
			}
		}

		private List<Point> Corners()
		{
			double x = Math.Min(left, right), y = Math.Min(top, bottom);
			double x2 = Math.Max(left, right), y2 = Math.Max(top, bottom);
			return new List<Point> { new Point(x, y), new Point(x2, y), new Point(x2, y2), new Point(x, y2) };
		}

		private void CompleteResize()
		{
			var corners = Corners();
			RaiseEvent(new ZoneRectResizedEventArgs(corners[0].X, corners[0].Y, corners[2].X - corners[0].X, corners[2].Y - corners[0].Y, this, ZoneResizedEvent));
			Redraw();
		}
	}
}
