using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Parameters
{
	/// <summary>
	/// The parameters panel of a selected product: its name, its
	/// channels and the one chosen (ChannelSelectionChanged), whose presets are offered (one is
	/// applied with ApplyPreset) and whose parameters are shown; OpenAdvancedParameters opens the
	/// device's advanced parameters.
	/// </summary>
	public class ProductParametersViewModel : NotifyPropertyChangedBase
	{
		private ChannelViewModel selectedChannel;
		private ChannelTypePreset selectedPreset;

		public ProductParametersViewModel(ProductViewModel product, FloorViewModel floor)
		{
			Product = product;
			Floor = floor;
			Channels = new ObservableCollection<ChannelViewModel>(product.Channels);
			ChannelSelectionChanged = new DelegateCommand<ChannelViewModel>(SelectChannel, c => c != null && Channels.Contains(c));
			ApplyPreset = new DelegateCommand(ExecuteApplyPreset, () => SelectedPreset != null && SelectedChannel?.Function != null);
			OpenAdvancedParameters = new DelegateCommand(ExecuteOpenAdvancedParameters, () => Product.Device != null);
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
				OnPropertyChanged("Parameters");
				SelectedPreset = value?.Function?.Preset;
			}
		}

		/// <summary>
		/// The preset chosen in the list, applied to the chosen channel by ApplyPreset.
		/// </summary>
		public ChannelTypePreset SelectedPreset
		{
			get { return selectedPreset; }
			set { selectedPreset = value; OnPropertyChanged("SelectedPreset"); }
		}

		/// <summary>
		/// Visible parameters of the chosen channel.
		/// </summary>
		public System.Collections.IEnumerable Parameters => SelectedChannel?.Function?.GetParameters(true).ToList();

		public ICommand ApplyPreset { get; }

		public ICommand OpenAdvancedParameters { get; }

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

		/// <summary>
		/// Gives the chosen channel the chosen preset through its device's activation processor and
		/// refreshes the product's channels.
		/// </summary>
		private void ExecuteApplyPreset()
		{
			var function = SelectedChannel.Function;
			var processor = function.FunctionType == FunctionType.Bus ? new ActivationProcessor((BusDevice)function.Device) : new ActivationProcessor((PowerDevice)function.Device);
			BusFunctionDesigner.ApplyPreset(function, SelectedPreset, processor, true);
			ChannelHelper.TryUpdateChannels(function.FunctionType == FunctionType.Power, Product, processor);
			OnPropertyChanged("Parameters");
		}

		private void ExecuteOpenAdvancedParameters()
		{
			var view = new AdvancedDeviceParameters(Product, Floor, new ActivationProcessor(Product.Device));
			new JaldeMex.Omega.Common.Controls.ModalDialogWindow(System.Windows.Application.Current.MainWindow, view, true, Name,
				JaldeMex.Omega.Common.Controls.DialogButtons.Close).ShowDialog();
			OnPropertyChanged("Parameters");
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
