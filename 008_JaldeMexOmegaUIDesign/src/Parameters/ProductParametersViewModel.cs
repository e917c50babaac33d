using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Parameters
{
	/// <summary>
	/// The parameters panel of a selected product: its name, its
	/// channels and the one chosen (ChannelSelectionChanged), whose presets are offered.
	/// </summary>
	public class ProductParametersViewModel : NotifyPropertyChangedBase
	{
		private ChannelViewModel selectedChannel;

		public ProductParametersViewModel(ProductViewModel product, FloorViewModel floor)
		{
			Product = product;
			Floor = floor;
			Channels = new ObservableCollection<ChannelViewModel>(product.Channels);
			ChannelSelectionChanged = new DelegateCommand<ChannelViewModel>(SelectChannel, c => c != null && Channels.Contains(c));
			Product.PropertyChanged += Product_PropertyChanged;
		}

		public ProductViewModel Product { get; }

		public FloorViewModel Floor { get; }

		public string Name => Product.Name;

		public ObservableCollection<ChannelViewModel> Channels { get; }

		public ChannelViewModel SelectedChannel
		{
			get { return selectedChannel; }
			private set
			{
				selectedChannel = value;
				OnPropertyChanged("SelectedChannel");
				OnPropertyChanged("Presets");
			}
		}

		/// <summary>
		/// Presets of the chosen channel's type.
		/// </summary>
		public System.Collections.IEnumerable Presets => SelectedChannel?.Function?.Channel?.Type?.Presets?.ToList();

		/// <summary>
		/// Chooses a channel of the product (the parameter is its ChannelViewModel) and marks it
		/// as the only selected one.
		/// </summary>
		public ICommand ChannelSelectionChanged { get; }

		private void SelectChannel(ChannelViewModel channel)
		{
			foreach (var c in Channels)
			{
				c.IsSelected = c == channel;
			}
			SelectedChannel = channel;
		}

		private void Product_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name" || e.PropertyName == string.Empty)
			{
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Stops following the product; called when the panel shows something else.
		/// </summary>
		public void UnsubscribeEvents()
		{
			Product.PropertyChanged -= Product_PropertyChanged;
		}
	}
}
