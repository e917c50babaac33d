using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Common.Controls.Catalog.Filters
{
    /// <summary>
    /// A filter with one choice out of a list; the first choice (usually "All") lets everything
    /// through and is the reset setting.
    /// </summary>
    public abstract class CatalogComboFilter<T> : CatalogFilter<T>
    {
        private CatalogComboItem selectedItem;

        public ObservableCollection<CatalogComboItem> PossibleItems { get; } = new ObservableCollection<CatalogComboItem>();

        public CatalogComboItem SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// The choices offered for this catalogue and installation, the reset one first.
        /// </summary>
        public abstract IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<T> catalog, Installation installation);

        /// <summary>
        /// Fills <see cref="PossibleItems"/> and keeps the selected choice when it is offered
        /// again (same tag), else selects the first.
        /// </summary>
        public override void InitFilter(IEnumerable<T> catalog, Installation installation)
        {
            var previousTag = selectedItem?.Tag;
            PossibleItems.Clear();
            foreach (var item in InitFilterPossibleItems(catalog, installation))
            {
                PossibleItems.Add(item);
            }
            selectedItem = PossibleItems.FirstOrDefault(i => previousTag != null && i.Tag == previousTag) ?? PossibleItems.FirstOrDefault();
            OnPropertyChanged(nameof(SelectedItem));
        }

        public override void ResetFilter()
        {
            SelectedItem = PossibleItems.FirstOrDefault();
        }
    }
}
