using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	public class ZoneCanvas : SelectableCanvas<ZoneViewModel, ZoneInteractiveControl>
	{
		protected override ZoneInteractiveControl ProvideControlForItem(ZoneViewModel item) { return null; }
	}

	public class ProductCanvas : SelectableCanvas<ProductViewModel, ProductInteractiveControl>
	{
		protected override ProductInteractiveControl ProvideControlForItem(ProductViewModel item) { return null; }
	}

	public class LinkCanvas : SelectableCanvas<LinkViewModel, LinkControl>
	{
		protected override LinkControl ProvideControlForItem(LinkViewModel item) { return null; }
	}
}
