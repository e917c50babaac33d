/*
 * Offers a bus-type choice for the commissioning device list and narrows the devices to the chosen
 * bus. InitFilterPossibleItems yields a fixed "All" entry and one entry per bus type, with the
 * enum name as the tag. FilterCatalog compares that tag with each device model's bus type. When
 * the choice is not "All", it also records itself in the list of active filters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.UI.Commissioning.Resources;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    public class CommissioningBusProtocolComboFilter : CatalogComboFilter<DeviceViewModel>
    {
        public override IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<DeviceViewModel> catalog, Installation installation)
        {
            yield return new CatalogComboItem { Tag = "All", Label = Resources_Commissioning.cmbAllBuses };
            // Tags are BusType names, so FilterCatalog can compare them directly with
            // BusType.ToString() on each device model.
            yield return new CatalogComboItem { Tag = BusType.KNX.ToString(), Label = "KNX" };
            yield return new CatalogComboItem { Tag = BusType.Modbus.ToString(), Label = "Modbus" };
            yield return new CatalogComboItem { Tag = BusType.Other.ToString(), Label = BusType.Other.ToString() };
        }

        public override IEnumerable<DeviceViewModel> FilterCatalog(IEnumerable<DeviceViewModel> catalog, 
            ObservableCollection<FilterActivated<DeviceViewModel>> activatedFiltersList)
        {
            if (SelectedItem.Tag != "All")
            {
                // A device with no model but with controller data passes for KNX or Modbus, never
                // for Other. A device with neither is dropped. The lambda reads SelectedItem when
                // the sequence is enumerated, not when this method runs.
                catalog = catalog.Where(p =>
                    p.DeviceModel != null
                        ? p.DeviceModel.BusType.ToString() == SelectedItem.Tag
                        : p.ControllerData != null && (BusType.Modbus.ToString() == SelectedItem.Tag || BusType.KNX.ToString() == SelectedItem.Tag));
                activatedFiltersList.Add(new FilterActivated<DeviceViewModel> { Filter = this, Label = SelectedItem.Label });
            }
            return catalog;
        }
    }
}
