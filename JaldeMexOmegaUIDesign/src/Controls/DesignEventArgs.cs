using System.Collections.Generic;
using System.Windows;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A zone control was clicked.
	/// </summary>
	public class ZoneClickedEventArgs : RoutedEventArgs
	{
		public ZoneViewModel Zone { get; }

		public ZoneClickedEventArgs(ZoneViewModel zone, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			Zone = zone;
		}
	}

	/// <summary>
	/// A rectangle zone was resized to X, Y, Width, Height (plan units).
	/// </summary>
	public class ZoneRectResizedEventArgs : RoutedEventArgs
	{
		public double X { get; }
		public double Y { get; }
		public double Width { get; }
		public double Height { get; }

		public ZoneRectResizedEventArgs(double x, double y, double width, double height, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}

	/// <summary>
	/// A polygon zone was reshaped to Points (plan units).
	/// </summary>
	public class ZonePolyResizedEventArgs : RoutedEventArgs
	{
		public IList<Point> Points { get; }

		public ZonePolyResizedEventArgs(IList<Point> points, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			Points = points;
		}
	}

	/// <summary>
	/// A zone was dragged by X, Y (plan units).
	/// </summary>
	public class ZoneMovedEventArgs : RoutedEventArgs
	{
		public double X { get; }
		public double Y { get; }

		public ZoneMovedEventArgs(double x, double y, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// A link line or link node was clicked; Channel is the member on the clicked line's end, if any.
	/// </summary>
	public class LinkClickedEventArgs : RoutedEventArgs
	{
		public LinkViewModel Link { get; }
		public ChannelViewModel Channel { get; }

		public LinkClickedEventArgs(LinkViewModel link, ChannelViewModel channel, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			Link = link;
			Channel = channel;
		}
	}

	/// <summary>
	/// A channel control moved or changed size, so the lines drawn to it must be redrawn.
	/// </summary>
	public class LinkInvalidationSuggestedEventArgs : RoutedEventArgs
	{
		public ChannelViewModel Channel { get; }

		public LinkInvalidationSuggestedEventArgs(ChannelViewModel channel, object source, RoutedEvent routedEvent) : base(routedEvent, source)
		{
			Channel = channel;
		}
	}
}
