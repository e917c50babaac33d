using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Parameters;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;

namespace JaldeMex.Omega.UI.Design.Parameters
{
	/// <summary>
	/// The advanced parameters of a device: its preset (Presets, SelectedPreset) and the visible
	/// parameters of its functions (Parameters), written through the device's activation processor;
	/// the product's channels are refreshed after each change.
	/// </summary>
	public class AdvancedDeviceParameterViewModel : NotifyPropertyChangedBase
	{
		private readonly ProductViewModel product;
		private readonly FloorViewModel floor;
		private readonly ActivationProcessor processor;
		private ComboItem selectedPreset;

		public AdvancedDeviceParameterViewModel(ProductViewModel product, FloorViewModel floor, ActivationProcessor processor)
		{
			this.product = product;
			this.floor = floor;
			this.processor = processor;
			Presets = new ObservableCollection<ComboItem>();
			Parameters = new ObservableCollection<ProductParameters>();
			if (product?.Device != null)
			{
				foreach (var preset in product.Device.Product.Presets)
				{
					var item = new ComboItem(preset.Id.ToString(), LocalizationManager.Label(preset));
					Presets.Add(item);
					if (preset.Id.ToString() == product.Device.PresetId?.ToString())
					{
						selectedPreset = item;
					}
				}
				foreach (var function in product.Device.GetFunctions())
				{
					foreach (var parameter in function.GetParameters(true))
					{
						Parameters.Add(new ProductParameters { ChannelId = function.ChannelId, Id = parameter.Id, Name = function.Name + ": " + parameter.Definition.Name,
							Value = parameter.Value, Values = parameter.Definition.Type?.EnumValues });
					}
				}
			}
			ParamSelectionChanged = new DelegateCommand<ProductParameters>(ApplyParameter, p => ParamSelectionChangedCanExecute(p));
		}

		public ObservableCollection<ComboItem> Presets { get; }

		public ComboItem SelectedPreset
		{
			get { return selectedPreset; }
			set { selectedPreset = value; OnPropertyChanged("SelectedPreset"); }
		}

		/// <summary>
		/// The visible parameters of the device's functions, each with its channel.
		/// </summary>
		public ObservableCollection<ProductParameters> Parameters { get; }

		/// <summary>
		/// Writes a changed parameter (a ProductParameters) to the device.
		/// </summary>
		public ICommand ParamSelectionChanged { get; }

		public bool ParamSelectionChangedCanExecute(object parameter)
		{
			return parameter is ProductParameters && processor != null;
		}

		private void ApplyParameter(ProductParameters parameter)
		{
			var processing = processor.GetProcessingParameter(parameter.ChannelId, parameter.Id);
			if (processing == null)
			{
				return;
			}
			processing.Value = parameter.Value;
			processor.AddUpdatedParameter(processing, true);
			ChannelHelper.TryUpdateChannels(false, product, processor);
		}

		public bool PresetSelectionChangedCanExecute(object parameter)
		{
			return product?.Device != null && processor != null;
		}

		/// <summary>
		/// Applies the newly selected preset unless the device already has it.
		/// </summary>
		public void PresetSelectionChangedExecute(ComboItem selected)
		{
			if (selected == null || selected.Value == product.Device.PresetId?.ToString())
			{
				return;
			}
			var preset = product.Device.Product.Presets.FirstOrDefault(p => p.Id.ToString() == selected.Value);
			if (preset == null)
			{
				return;
			}
			BusDeviceDesigner.ApplyPreset(product.Device, preset, processor, true);
			ChannelHelper.TryUpdateChannels(false, product, processor);
		}
	}
}
