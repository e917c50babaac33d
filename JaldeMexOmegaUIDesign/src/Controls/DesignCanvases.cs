using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// Zones of a floor or subzones of a zone. Each zone control sits at (0,0) and draws its
	/// outline in floor coordinates, so nested zone and product canvases keep the floor's frame.
	/// </summary>
	public class ZoneCanvas : SelectableCanvas<ZoneViewModel, ZoneInteractiveControl>
	{
		protected override ZoneInteractiveControl ProvideControlForItem(ZoneViewModel item)
		{
			ZoneInteractiveControl control = item.ShapeType == ZoneShapeType.Polygon ? new ZonePolyControl() : new ZoneRectControl();
			control.DataContext = item;
			return control;
		}

		protected override void OnPositionUpdated(ZoneViewModel item, ZoneInteractiveControl control)
		{
			SetLeft(control, 0);
			SetTop(control, 0);
			control.Redraw();
		}
	}

	/// <summary>
	/// Products placed directly on a floor or in a zone; a load shows its icon and its one channel,
	/// a device its icon and a grid of its channels.
	/// </summary>
	public class ProductCanvas : SelectableCanvas<ProductViewModel, ProductInteractiveControl>
	{
		protected override ProductInteractiveControl ProvideControlForItem(ProductViewModel item)
		{
			UIElement content = item.Type == ProductType.LoadProduct ? new ProductLoadControl() : new ProductDeviceControl();
			return new ProductInteractiveControl { DataContext = item, Content = content };
		}
	}

	/// <summary>
	/// Links of a floor. Each link control sits at (0,0) and draws its node at the link's X, Y and
	/// a line from the node to every member channel shown on the floor.
	/// </summary>
	public class LinkCanvas : SelectableCanvas<LinkViewModel, LinkControl>
	{
		/// <summary>
		/// Raised by a channel control whose place on the plan changed, so the lines to it follow.
		/// </summary>
		public static readonly RoutedEvent LinkInvalidationSuggestedEvent = EventManager.RegisterRoutedEvent("LinkInvalidationSuggested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LinkCanvas));

		protected override LinkControl ProvideControlForItem(LinkViewModel item)
		{
			return new LinkControl { DataContext = item };
		}

		protected override void OnPositionUpdated(LinkViewModel item, LinkControl control)
		{
			SetLeft(control, 0);
			SetTop(control, 0);
			control.Redraw();
		}

		/// <summary>
		/// Redraws the links that have the channel of the event among their members.
		/// </summary>
		public void UpdateLinksToChannel(LinkInvalidationSuggestedEventArgs args)
		{
			foreach (var control in Children.OfType<LinkControl>())
			{
				if (control.DataContext is LinkViewModel link && link.Members.Contains(args.Channel))
				{
					control.Redraw();
				}
			}
		}
	}
}
