using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	/// <summary>
	/// The member channels of a link (one ChannelItemViewModel per function), over the group
	/// addresses of the installation read once.
	/// </summary>
	public class GroupAddressManagementViewModel : NotifyPropertyChangedBase
	{
		public GroupAddressManagementViewModel(LinkViewModel link)
		{
			Link = link;
			InstallationGroupAddresses = InstallationDesigner.GetInstallation().GetGroupAddresses().ToList();
			Channels = new ObservableCollection<ChannelItemViewModel>(link.Members
				.Where(m => m.Function != null)
				.Select(m => m.Function)
				.Distinct()
				.Select(f => new ChannelItemViewModel(f, this)));
		}

		public LinkViewModel Link { get; }

		public List<GroupAddress> InstallationGroupAddresses { get; }

		public ObservableCollection<ChannelItemViewModel> Channels { get; }
	}
}
