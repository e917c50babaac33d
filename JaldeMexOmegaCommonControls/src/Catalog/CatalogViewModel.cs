using System.Collections.Generic;
using System.Collections.ObjectModel;
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls.Catalog
{
    /// <summary>
    /// A catalogue's list: every entry it shows and the one selected.
    /// </summary>
    public class CatalogViewModel : NotifyPropertyChangedBase
    {
        private object selectedCatalogItem;

        public IList<object> AllProducts { get; } = new ObservableCollection<object>();

        public object SelectedCatalogItem
        {
            get => selectedCatalogItem;
            set { selectedCatalogItem = value; OnPropertyChanged(nameof(SelectedCatalogItem)); }
        }
    }
}
