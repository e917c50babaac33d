using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
	/// <summary>
	/// A product on the plan: a bus device (Device) or a load (Load), its channels and icon. X and
	/// Y are the centre in plan units, stored in the core through DeviceDesigner.SetMap.
	/// </summary>
	public class ProductViewModel : SelectableItem
	{
		private string name;
		private bool showName;
		private bool showPhysicalAddress;
		private string tooltip;
		private int numberOfRows;
		private int numberOfColumns;

		public ProductViewModel()
		{
			Channels = new ObservableCollection<ChannelViewModel>();
			ChannelsDescription = new ObservableCollection<ChannelDescriptionViewModel>();
			IconRepresentation = new ProductIconRepresentation { Parentdevice = this };
		}

		public int Id { get; set; }

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					// The name given on the plan is the core device's or load's, kept in the project.
					var core = (AbstractDevice)Device ?? Load;
					if (core != null && core.Name != value)
					{
						core.Name = value;
						core.Save();
					}
					OnPropertyChanged("Name");
					OnPropertyChanged("DisplayedName");
				}
			}
		}

		/// <summary>
		/// The name as the plan shows it (empty while names are hidden), or the individual
		/// address while ShowPhysicalAddress is on and the device has one.
		/// </summary>
		public string DisplayedName => ShowPhysicalAddress && !string.IsNullOrEmpty(PhysicalAddress) ? PhysicalAddress : IsNameVisible ? Name : string.Empty;

		/// <summary>
		/// Individual address of the device ("area.line.device"), set by UpdatePhysicalAddress.
		/// </summary>
		public string PhysicalAddress { get; private set; }

		/// <summary>
		/// The plan shows the individual address in place of the name (report screenshots).
		/// </summary>
		public bool ShowPhysicalAddress
		{
			get { return showPhysicalAddress; }
			set
			{
				if (showPhysicalAddress != value)
				{
					showPhysicalAddress = value;
					OnPropertyChanged("ShowPhysicalAddress");
					OnPropertyChanged("DisplayedName");
				}
			}
		}

		/// <summary>
		/// Reads the individual address from the device (empty while it has none).
		/// </summary>
		public void UpdatePhysicalAddress(BusDevice device)
		{
			PhysicalAddress = device?.PhysicalDevice is SModeDevice sModeDevice && sModeDevice.Ia.HasValue
				? (sModeDevice.Line != null
					? string.Format("{0}.{1}.{2}", sModeDevice.Line.Address >> 4, sModeDevice.Line.Address & 0xF, sModeDevice.Ia.Value)
					: sModeDevice.Ia.Value.ToString())
				: string.Empty;
			OnPropertyChanged("PhysicalAddress");
			OnPropertyChanged("DisplayedName");
		}

		public bool ShowName
		{
			get { return showName; }
			set
			{
				if (showName != value)
				{
					showName = value;
					OnPropertyChanged("ShowName");
					OnPropertyChanged("IsNameVisible");
					OnPropertyChanged("DisplayedName");
				}
			}
		}

		public bool IsNameVisible => ShowName && !string.IsNullOrEmpty(Name);

		public ProductType Type { get; set; }

		public string ProductId { get; set; }

		/// <summary>
		/// Catalog model of a bus device product.
		/// </summary>
		public CatalogProduct ProductModel { get; set; }

		/// <summary>
		/// Library model of a load product.
		/// </summary>
		public Product LoadModel { get; set; }

		public BusDevice Device { get; set; }

		public PowerDevice Load { get; set; }

		/// <summary>
		/// The zone or subzone the product lies in; null on the floor.
		/// </summary>
		public ZoneViewModel Parent { get; set; }

		public ObservableCollection<ChannelViewModel> Channels { get; private set; }

		public ObservableCollection<ChannelDescriptionViewModel> ChannelsDescription { get; private set; }

		public ProductIconRepresentation IconRepresentation { get; private set; }

		public string Tooltip
		{
			get { return tooltip; }
			private set { tooltip = value; OnPropertyChanged("Tooltip"); }
		}

		public int NumberOfRows
		{
			get { return numberOfRows; }
			private set { numberOfRows = value; OnPropertyChanged("NumberOfRows"); }
		}

		public int NumberOfColumns
		{
			get { return numberOfColumns; }
			private set { numberOfColumns = value; OnPropertyChanged("NumberOfColumns"); }
		}

		/// <summary>
		/// Fills the view model from a core device: identity, position, model, channels and icon.
		/// </summary>
		public void UpdateProductFromCore(AbstractDevice device, ProductType type, Domain floor, bool isEyeChecked = false)
		{
			Type = type;
			Id = device.Id;
			Name = device.Name;
			if (device is BusDevice busDevice)
			{
				Device = busDevice;
				ProductId = busDevice.ProductId;
				ProductModel = busDevice.CatalogProduct;
				X = busDevice.X;
				Y = busDevice.Y;
				foreach (var function in busDevice.GetFunctions())
				{
					var channel = new ChannelViewModel(function, this) { CanShow = !isEyeChecked };
					Channels.Add(channel);
					ChannelsDescription.Add(new ChannelDescriptionViewModel(channel));
				}
				GetInfoForTooltip(busDevice);
				InitializeProductIcon();
				InitializeIconRepresentation();
				ComputeNumberRowsAndColumns();
			}
			else if (device is PowerDevice powerDevice)
			{
				Load = powerDevice;
				LoadModel = powerDevice.Product;
				ProductId = powerDevice.Product?.Id;
				X = powerDevice.X;
				Y = powerDevice.Y;
				var channel = new ChannelViewModel(powerDevice.GetFunctions().FirstOrDefault(), this) { CanShow = !isEyeChecked };
				Channels.Add(channel);
				ChannelsDescription.Add(new ChannelDescriptionViewModel(channel));
				// The preset's icon, else the load's own, which the loads catalog shows on drop.
				var preset = powerDevice.Product?.Channels.FirstOrDefault()?.Type.Presets.FirstOrDefault(p => p.Id == powerDevice.PresetId);
				IconRepresentation.IconSource = ProductImageHelper.LoadIcon(preset?.Icon.ImageMedium ?? powerDevice.Product?.Icon?.ImageMedium, true);
			}
		}

		/// <summary>
		/// Tooltip text: product label, name and individual address when the device has one.
		/// </summary>
		public void GetInfoForTooltip(BusDevice device)
		{
			if (device == null)
			{
				Tooltip = Name;
				return;
			}
			var lines = new List<string> { LocalizationManager.ShortLabel(device.Product), Name };
			if (device.PhysicalDevice is SModeDevice sModeDevice && sModeDevice.Ia.HasValue)
			{
				lines.Add(sModeDevice.Line != null
					? string.Format("{0}.{1}.{2}", sModeDevice.Line.Address >> 4, sModeDevice.Line.Address & 0xF, sModeDevice.Ia.Value)
					: sModeDevice.Ia.Value.ToString());
			}
			Tooltip = string.Join(Environment.NewLine, lines.Where(l => !string.IsNullOrEmpty(l)));
		}

		/// <summary>
		/// Loads the icon of a bus device from its catalog model.
		/// </summary>
		public void InitializeProductIcon()
		{
			if (ProductModel != null && ProductModel.Icon != null)
			{
				IconRepresentation.IconSource = ProductImageHelper.LoadIcon(ProductModel.Icon.ImageMedium, true);
			}
		}

		/// <summary>
		/// Ties the icon to this product and places it in the first cell above the channels.
		/// </summary>
		public void InitializeIconRepresentation()
		{
			IconRepresentation.Parentdevice = this;
			IconRepresentation.Row = 0;
			IconRepresentation.Col = 0;
			IconRepresentation.IsSelected = IsSelected;
		}

		/// <summary>
		/// Channels are laid out in a near-square grid below the icon: for 5 channels, 2 rows of
		/// 3 columns; the icon spans the first row.
		/// </summary>
		public void ComputeNumberRowsAndColumns()
		{
			int count = Math.Max(1, Channels.Count);
			NumberOfColumns = (int)Math.Ceiling(Math.Sqrt(count));
			NumberOfRows = (int)Math.Ceiling(count / (double)NumberOfColumns) + 1;
			IconRepresentation.ColSpan = NumberOfColumns;
			IconRepresentation.RowSpan = 1;
		}

		/// <summary>
		/// Shows the channels whose category is among the filters ("other" shows uncategorised
		/// ones); returns whether any channel is shown.
		/// </summary>
		public bool FilterChannel(IEnumerable<string> filters)
		{
			var filterList = filters.ToList();
			bool any = false;
			foreach (var channel in Channels)
			{
				bool show = channel.BusinessCat == null ? filterList.Contains("other") : filterList.Contains(channel.BusinessCat);
				if (show)
				{
					channel.CanShow = true;
					any = true;
				}
			}
			return any;
		}

		/// <summary>
		/// Stores the plan position of the device or load in the core.
		/// </summary>
		public override void SaveCoordinates(Domain domain = null)
		{
			if (Device != null)
			{
				DeviceDesigner.SetMap(Device, X, Y);
			}
			else if (Load != null)
			{
				DeviceDesigner.SetMap(Load, X, Y);
			}
		}
	}
}
