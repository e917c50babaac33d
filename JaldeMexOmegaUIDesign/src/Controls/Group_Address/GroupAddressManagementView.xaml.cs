using System.Windows.Controls;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	/// <summary>
	/// The group addresses of a link: for each member channel, its datapoints and the addresses
	/// they send or listen on.
	/// </summary>
	public partial class GroupAddressManagementView : UserControl
	{
		public GroupAddressManagementView(LinkViewModel link)
		{
			InitializeComponent();
			DataContext = new GroupAddressManagementViewModel(link);
		}
	}
}
