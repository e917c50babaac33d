using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
	/// <summary>
	/// Text shown beside a channel on the plan (name and preset) when datapoints are displayed.
	/// </summary>
	public class ChannelDescriptionViewModel : NotifyPropertyChangedBase
	{
		public ChannelDescriptionViewModel(ChannelViewModel channel)
		{
			Channel = channel;
		}

		public ChannelViewModel Channel { get; }

		public string Name => Channel?.Function?.Name;

		public string Preset => Channel?.Function?.Preset?.Label();
	}
}
