/*
 * Carries a product, link and channel together as one selection update message.
 */
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls.LinkAutoConnect
{
    public class UpdateSelectedItemEventMessage
    {
        public ProductViewModel Product { get; set; }
        public LinkViewModel Link { get; set; }
        public ChannelViewModel Channel { get; set; }
    }
}
