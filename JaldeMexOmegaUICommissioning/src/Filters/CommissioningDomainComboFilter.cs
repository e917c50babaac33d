/*
 * Lets the commissioning device list be narrowed to a place in the installation's building tree.
 * The combo lists "All", then, for each building, the names of all its descendants followed by the
 * building's own name. Names serve as both tag and label. Filtering keeps devices that have a
 * model and whose parent, grandparent or great-grandparent has the selected name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.UI.Commissioning.Resources;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    public class CommissioningDomainComboFilter : CatalogComboFilter<DeviceViewModel>
    {
        public override IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<DeviceViewModel> catalog, Installation installation)
        {
            var res = new List<CatalogComboItem> { new CatalogComboItem { Tag = "All", Label = Resources_Commissioning.cmbAllDomains } };
            // With no installation or no buildings, the combo offers only "All".
            if (installation == null || installation.GetBuildings().Count <=0) return res;
            foreach (var building in installation.GetBuildings())
            {
                // A building's descendants are added before the building itself. Equal names in
                // different places give duplicate entries, and one tag then matches all of them.
                foreach (var child in building.GetAllChildren())
                    res.Add(new CatalogComboItem { Tag = child.Name , Label = child.Name });
                res.Add(new CatalogComboItem { Tag = building.Name , Label = building.Name });
            }
            
            return res;
        }

        public override IEnumerable<DeviceViewModel> FilterCatalog(IEnumerable<DeviceViewModel> catalog, ObservableCollection<FilterActivated<DeviceViewModel>> activatedFiltersList)
        {
            if (SelectedItem.Tag != "All")
            {
                // Only three ancestor levels are checked. For example, a device under room, floor
                // and building matches the building name, but an ancestor one level higher would
                // not. Devices without a model are excluded.
                catalog = catalog.Where(p => p.DeviceModel != null ? p.Parent?.Name == SelectedItem.Tag || p.Parent?.Parent?.Name == SelectedItem.Tag || p.Parent?.Parent?.Parent?.Name == SelectedItem.Tag : false);
                activatedFiltersList.Add(new FilterActivated<DeviceViewModel> { Filter = this, Label = SelectedItem.Label });
            }
            return catalog;
        }
        
    }
}
