using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    /// <summary>
    /// A mimic of the ChannelViewModel model that is proper to multifloor
    /// channels. Was designed because we need some free nodes in the
    /// multifloor links to prevent the node group behaviour in the links
    /// by putting them in an obviously distinct category. 
    /// </summary>
    public class MultifloorChannelViewModel : ChannelViewModel
    {
        /// <summary>
        /// Both base constructor arguments are passed as null, so nothing that comes from them is
        /// set for these channels.
        /// </summary>
        public MultifloorChannelViewModel() : base(null, null)
        {
        }
    }
}
