using System.Windows.Media;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;

namespace JaldeMex.Omega.Common.Controls.Catalog
{
    /// <summary>
    /// An entry of a product catalogue: a device model or a load model, with its label and
    /// icon. A drag from a <see cref="CatalogControl"/> carries it under the key "Product".
    /// </summary>
    public class CatalogProductViewModel : NotifyPropertyChangedBase
    {
        private CatalogProduct deviceModel;
        private Product loadModel;
        private string label;
        private ImageSource iconMediumSource;

        /// <summary>
        /// The catalogue's device model; null for a load.
        /// </summary>
        public CatalogProduct DeviceModel
        {
            get => deviceModel;
            set { deviceModel = value; OnPropertyChanged(nameof(DeviceModel)); }
        }

        /// <summary>
        /// The catalogue's load model; null for a device.
        /// </summary>
        public Product LoadModel
        {
            get => loadModel;
            set { loadModel = value; OnPropertyChanged(nameof(LoadModel)); }
        }

        public string Label
        {
            get => label;
            set { label = value; OnPropertyChanged(nameof(Label)); }
        }

        public ImageSource IconMediumSource
        {
            get => iconMediumSource;
            set { iconMediumSource = value; OnPropertyChanged(nameof(IconMediumSource)); }
        }
    }
}
