using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	/// <summary>
	/// One datapoint of a channel: its direction ("Out", or the channel's padded "In"), its name and
	/// the group addresses of the function on it ("a/b/c", joined by ", "). IsForced keeps those
	/// addresses from being renumbered.
	/// </summary>
	public class DatapointViewModel : NotifyPropertyChangedBase
	{
		private bool isForced;

		public DatapointViewModel(Datapoint datapoint, ChannelItemViewModel parent, string inputLabel)
		{
			Datapoint = datapoint;
			Parent = parent;
			DirectionLabel = datapoint.IsOutput ? "Out" : inputLabel;
			Name = datapoint.Name;
			GroupAddresses = parent.FunctionGroupAddresses.Where(ga => ga.DatapointId == datapoint.Id).ToList();
			Addresses = string.Join(", ", GroupAddresses.Select(ga => Strings.GaToString(ga.Address)));
			isForced = GroupAddresses.Any() && GroupAddresses.All(ga => ga.IsForced);
		}

		public Datapoint Datapoint { get; }

		public ChannelItemViewModel Parent { get; }

		public System.Collections.Generic.List<GroupAddress> GroupAddresses { get; }

		public string DirectionLabel { get; }

		public string Name { get; }

		public string Addresses { get; }

		public bool HasAddresses => GroupAddresses.Any();

		public bool IsForced
		{
			get { return isForced; }
			set
			{
				isForced = value;
				foreach (var groupAddress in GroupAddresses)
				{
					LinkDesigner.ForceGroupAddress(groupAddress, value);
				}
				OnPropertyChanged("IsForced");
			}
		}
	}
}
