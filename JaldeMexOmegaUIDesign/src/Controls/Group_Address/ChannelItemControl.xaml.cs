/*
 * Builds the display data for one device function: product image and labels from its bus device,
 * the parent's group addresses for that function, and one view model per datapoint. Each datapoint
 * view model receives this item as its parent, and this item keeps the management view model it
 * was built for. The control itself only loads its XAML.
 */
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
    /// <summary>
    /// Interaction logic for ChannelItemControl.xaml
    /// </summary>
    public partial class ChannelItemControl
    {
        public ChannelItemControl()
        {
            InitializeComponent();
        }
    }


    public class ChannelItemViewModel : NotifyPropertyChangedBase
    {
        public readonly GroupAddressManagementViewModel ParentViewModel;
        
        /// <summary>
        /// Taken once in the constructor by filtering the parent's InstallationGroupAddresses on
        /// FunctionId; it is a separate list, not a live view of the parent's.
        /// </summary>
        public readonly List<GroupAddress> FunctionGroupAddresses;
        public readonly IFunction Function;
        public ChannelItemViewModel(IFunction function, GroupAddressManagementViewModel parent)
        {
            ParentViewModel = parent;
            this.Function = function;
            // Product fields are filled only for a BusDevice and stay null otherwise. The product
            // needs at least one reference, since First throws on an empty sequence.
            if (function.Device is BusDevice d)
            {
                ProductImage = ProductImageHelper.LoadImage(d.Product.References.First().Image);
                ProductLocation = d.Domain.GetShortPath(true, " ");
                ReferenceLabel = d.Name;
                ReferenceModel = BusDeviceDesigner.Model(d);
                ProductLabel = LocalizationManager.ShortLabel(d.Product);
            }
            
            // Get the datapoints of the function
            var datapoints = function.GetDatapoints();
            // Get all GroupAddress that is created for this function
            FunctionGroupAddresses = parent.InstallationGroupAddresses.Where(ga => ga.FunctionId == function.Id).ToList();
            DatapointsViewModels = new ObservableCollection<DatapointViewModel>();
            // Create a vm for each datapoint.
            var inputLabel = "In" + (datapoints.All(c => !c.IsOutput) ? "" : "   ");
            // ParentViewModel and FunctionGroupAddresses are already set when each datapoint view
            // model receives this instance. The input label is "In" when no datapoint is an output
            // and "In" plus three spaces when any is, so two inputs and one output give "In   ".
            foreach (var datapoint in datapoints)
            {
                DatapointsViewModels.Add(new DatapointViewModel(datapoint, this, inputLabel));
            }

            ChannelLabel = LocalizationManager.Label(function.Channel);
        }

        private System.Windows.Media.Imaging.BitmapImage productImage;
        /// <summary>
        /// Each setter here raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ProductImage
        {
            get => productImage;
            set { productImage = value; OnPropertyChanged(nameof(ProductImage)); }
        }

        private string productLabel;
        public string ProductLabel
        {
            get => productLabel;
            set { productLabel = value; OnPropertyChanged(nameof(ProductLabel)); }
        }

        private string productLocation;
        public string ProductLocation
        {
            get => productLocation;
            set { productLocation = value; OnPropertyChanged(nameof(ProductLocation)); }
        }

        private string referenceLabel;
        public string ReferenceLabel
        {
            get => referenceLabel;
            set { referenceLabel = value; OnPropertyChanged(nameof(ReferenceLabel)); }
        }

        private string referenceModel;
        public string ReferenceModel
        {
            get => referenceModel;
            set { referenceModel = value; OnPropertyChanged(nameof(ReferenceModel)); }
        }

        private string channelLabel;
        public string ChannelLabel
        {
            get => channelLabel;
            set { channelLabel = value; OnPropertyChanged(nameof(ChannelLabel)); }
        }

        private ObservableCollection<DatapointViewModel> datapointsViewModels;
        public ObservableCollection<DatapointViewModel> DatapointsViewModels
        {
            get => datapointsViewModels;
            set { datapointsViewModels = value; OnPropertyChanged(nameof(DatapointsViewModels)); }
        }
    }
}
