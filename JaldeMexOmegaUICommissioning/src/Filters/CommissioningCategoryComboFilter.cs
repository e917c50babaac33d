/*
 * Lets the commissioning device list be narrowed to one product category taken from the library
 * catalog. The combo lists "All" followed by every library category, tagged by its id. Filtering
 * keeps only devices whose model belongs to the category with the selected id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ProductCategories;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.UI.Commissioning.Resources;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    public class CommissioningCategoryComboFilter : CatalogComboFilter<DeviceViewModel>
    {
        /// <summary>
        /// The category source is read once, when the filter is constructed, and shared by the item
        /// list and the filter lookup.
        /// </summary>
        private readonly IEnumerable<ProductCategory> categories = LibraryManager.Categories;

        public override IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<DeviceViewModel> catalog, Installation installation)
        {
            // Only the categories are sorted by their localized label, because OrderBy applies
            // before Concat, so "All" stays first.
            return new List<CatalogComboItem> { new CatalogComboItem { Tag = "All", Label = Resources_Commissioning.cmbAllCategories } }
                .Concat(categories.Select(c => new CatalogComboItem(c.Id, LocalizationManager.Label(c))).OrderBy(c => c.Label));
        }
        
        public override IEnumerable<DeviceViewModel> FilterCatalog(IEnumerable<DeviceViewModel> catalog, 
            ObservableCollection<FilterActivated<DeviceViewModel>> activatedFiltersList)
        {
            if (SelectedItem.Tag != "All")
            {
                // The category is looked up again for each device during enumeration. First throws
                // if no category has the selected id. Devices without a model never match.
                catalog = catalog.Where(p => p.DeviceModel != null ? p.DeviceModel.IsInCategory(categories.First(c => c.Id == SelectedItem.Tag)) : false);
                activatedFiltersList.Add(new FilterActivated<DeviceViewModel> { Filter = this, Label = SelectedItem.Label });
            }
            return catalog;
        }
    }
}
