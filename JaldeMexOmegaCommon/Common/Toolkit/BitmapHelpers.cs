using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Snapshots of what is on screen, used as drag ghosts and report images.
	/// </summary>
	public static class BitmapHelpers
	{
		/// <summary>
		/// Renders the part <paramref name="area"/> of <paramref name="visual"/> (in its own
		/// coordinates, at 96 dpi) into a bitmap and returns it as an Image element. Returns null
		/// when the visual is null or the area is empty, so nothing can be captured.
		/// </summary>
		public static FrameworkElement CaptureVisual(UIElement visual, Rect area)
		{
			if (visual == null || area.IsEmpty || area.Width < 1 || area.Height < 1)
			{
				return null;
			}

			var width = (int)Math.Ceiling(area.Width);
			var height = (int)Math.Ceiling(area.Height);

			// The visual is drawn through a brush whose viewbox is the requested area, so the
			// area's top-left corner lands at (0, 0) of the bitmap.
			var drawing = new DrawingVisual();
			using (var context = drawing.RenderOpen())
			{
				var brush = new VisualBrush(visual)
				{
					ViewboxUnits = BrushMappingMode.Absolute,
					Viewbox = area,
					Stretch = Stretch.None,
					AlignmentX = AlignmentX.Left,
					AlignmentY = AlignmentY.Top
				};
				context.DrawRectangle(brush, null, new Rect(0, 0, area.Width, area.Height));
			}

			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(drawing);
			bitmap.Freeze();

			return new Image
			{
				Source = bitmap,
				Stretch = Stretch.Fill,
				IsHitTestVisible = false
			};
		}
	}
}
