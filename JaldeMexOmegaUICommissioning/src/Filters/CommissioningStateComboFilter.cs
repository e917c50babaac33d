/*
 * Combo filter for the commissioning list with three choices: all states, Unconfigured and
 * Localized. Filtering works on IsAddressedButNotCommissioned: Unconfigured keeps devices where it
 * is false, and Localized keeps those where it is true. Every choice except "All" also adds
 * itself, with its label, to the active filter list shared with the other filters.
 */
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.UI.Commissioning.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    public class CommissioningStateComboFilter : CatalogComboFilter<DeviceViewModel>
    {
        public override IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<DeviceViewModel> catalog,
            Installation installation)
        {
            // The "All" tag is the sentinel that FilterCatalog checks to skip filtering; its label
            // is localized, while the two state labels below are raw enum names.
            yield return new CatalogComboItem
            {
                Tag = "All",
                Label = Resources_Commissioning.cmbAllStates
                
            };
            yield return new CatalogComboItem
            {
                Tag = CommissioningStateType.Unconfigured.ToString(),
                Label = CommissioningStateType.Unconfigured.ToString()
            };
            yield return new CatalogComboItem()
            {
                Tag = CommissioningStateType.Localized.ToString(),
                Label = CommissioningStateType.Localized.ToString()
            };
        }

        public override IEnumerable<DeviceViewModel> FilterCatalog(IEnumerable<DeviceViewModel> catalog,
            ObservableCollection<FilterActivated<DeviceViewModel>> activatedFiltersList)
        {
            // Requires a selected item. For example, choosing Localized keeps only
            // addressed-but-not-commissioned devices and adds an active entry labelled
            // "Localized"; a tag matching neither state still adds the entry but leaves the
            // catalog unchanged.
            if (SelectedItem.Tag != "All")
            {
                if(SelectedItem.Tag == CommissioningStateType.Unconfigured.ToString())
                {
                    // Where is lazy, so the predicate runs only when the caller enumerates the
                    // returned sequence.
                    catalog = catalog.Where(p => p.IsAddressedButNotCommissioned == false);
                }
                if (SelectedItem.Tag == CommissioningStateType.Localized.ToString())
                {
                    catalog = catalog.Where(p => p.IsAddressedButNotCommissioned == true);
                }
                activatedFiltersList.Add(new FilterActivated<DeviceViewModel>
                {
                    Filter = this,
                    Label = SelectedItem.Label
                });
            }
            return catalog;
        }
        
    }
}
