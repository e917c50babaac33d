/*
 * Moves and resizes the selection frame of a SelectionResizeViewModel with two thumbs in one grid.
 * Mouse deltas are divided by the zoom to turn them into plan units before they are added to the
 * frame. Place multiplies the frame back by the zoom to position and size the control on the
 * canvas. Any frame property change runs Place again, and only the move thumb reports a finished
 * drag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// The frame of a SelectionResizeViewModel on the plan: dragging inside moves it, dragging the
	/// bottom-right handle resizes it. Both raise SelectionResize while the mouse moves; a finished
	/// move raises SelectionMoved with the frame's new top-left in plan units.
	/// </summary>
	public class SelectionResizeControl : UserControl
	{
		public static readonly RoutedEvent SelectionResizeEvent = EventManager.RegisterRoutedEvent("SelectionResize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionResizeControl));

		public static readonly RoutedEvent SelectionMovedEvent = EventManager.RegisterRoutedEvent("SelectionMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionResizeControl));

		/// <summary>
		/// The frame being edited. It is swapped along with the data context, and the
		/// PropertyChanged subscription moves with it.
		/// </summary>
		private SelectionResizeViewModel frame;

		public SelectionResizeControl()
		{
			var frameTemplate = new FrameworkElementFactory(typeof(Rectangle));
			frameTemplate.SetValue(Shape.StrokeProperty, Brushes.DodgerBlue);
			frameTemplate.SetValue(Shape.StrokeThicknessProperty, 2.0);
			frameTemplate.SetValue(Shape.StrokeDashArrayProperty, new DoubleCollection { 4, 2 });
			frameTemplate.SetValue(Shape.FillProperty, new SolidColorBrush(Color.FromArgb(0x20, 0x1E, 0x90, 0xFF)));
			var move = new Thumb { Template = new ControlTemplate(typeof(Thumb)) { VisualTree = frameTemplate }, Cursor = System.Windows.Input.Cursors.SizeAll };
			move.DragDelta += (s, e) =>
			{
				// At zoom 2, a 10-pixel drag moves the frame by 5 plan units.
				frame.X += e.HorizontalChange / Zoom;
				frame.Y += e.VerticalChange / Zoom;
				RaiseEvent(new RoutedEventArgs(SelectionResizeEvent, this));
			};
			// The resize thumb has no completion handler, so a finished resize raises nothing
			// beyond its SelectionResize events.
			move.DragCompleted += (s, e) => RaiseEvent(new SelectionMovedEventArgs(frame.X, frame.Y, this, SelectionMovedEvent));
			var resize = new Thumb { Width = 12, Height = 12, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Cursor = System.Windows.Input.Cursors.SizeNWSE };
			resize.DragDelta += (s, e) =>
			{
				frame.Width += e.HorizontalChange / Zoom;
				frame.Height += e.VerticalChange / Zoom;
				RaiseEvent(new RoutedEventArgs(SelectionResizeEvent, this));
			};
			var grid = new Grid();
			// The resize thumb is added after the move thumb, so it is drawn above it and takes
			// presses in the bottom-right corner.
			grid.Children.Add(move);
			grid.Children.Add(resize);
			Content = grid;
			DataContextChanged += (s, e) =>
			{
				if (frame != null) frame.PropertyChanged -= OnFramePropertyChanged;
				frame = e.NewValue as SelectionResizeViewModel;
				if (frame != null) frame.PropertyChanged += OnFramePropertyChanged;
				Place();
			};
		}

		/// <summary>
		/// Without a frame or design options the zoom is taken as 1, so pixels and plan units are
		/// the same.
		/// </summary>
		private double Zoom => frame?.DesignOptions?.Zoom ?? 1.0;

		private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Place();
		}

		/// <summary>
		/// Puts the control over the frame at the current zoom.
		/// </summary>
		private void Place()
		{
			if (frame == null)
			{
				return;
			}
			// At zoom 2, a frame at X 50 with width 30 sits at 100 pixels and is 60 pixels wide.
			Canvas.SetLeft(this, frame.X * Zoom);
			Canvas.SetTop(this, frame.Y * Zoom);
			Width = frame.Width * Zoom;
			Height = frame.Height * Zoom;
		}
	}
}
