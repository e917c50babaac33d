/*
 * Holds two independent sets of commissioning filters as static instances, one for devices still
 * to configure and one for devices already configured. Because they are static, each filter keeps
 * its selection for the life of the process, and each list is shared by every caller. Within each
 * set, the "all filters" enumerator and the combo-filter list return the same four instances in
 * the same order: category, bus protocol, state and domain. The checkbox lists are returned empty.
 */
using JaldeMex.Omega.Common.Controls.Catalog.Filters;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    using System.Collections.Generic;
    
    public static class CommissioningFilterHelper
    {
        #region Devices to configure filters
        
        /// <summary>
        /// These four instances back both the enumerator and the combo list for devices to
        /// configure, so a selection made through one is seen through the other.
        /// </summary>
        private static readonly CommissioningCategoryComboFilter devicesToConfigureCategoryComboFilter = new CommissioningCategoryComboFilter();
        private static readonly CommissioningBusProtocolComboFilter devicesToConfigureBusProtocolComboFilter = new CommissioningBusProtocolComboFilter();
        private static readonly CommissioningStateComboFilter devicesToConfigureStateComboFilter = new CommissioningStateComboFilter();
        private static readonly CommissioningDomainComboFilter devicesToConfigureDomainComboFilter = new CommissioningDomainComboFilter();
        /// <summary>
        /// This list is filled on the first call to GetCommissioningDevicesToConfigureComboFilters,
        /// and the same instance is returned on every call.
        /// </summary>
        private static readonly List<CatalogComboFilter<DeviceViewModel>> devicesToConfigureComboFilters = new List<CatalogComboFilter<DeviceViewModel>>();
        private static readonly List<CatalogCheckboxFilter<DeviceViewModel>> devicesToConfigureCheckboxFilters = new List<CatalogCheckboxFilter<DeviceViewModel>>();

        /// <summary>
        /// Yields the shared instances in a fixed order without touching the combo list.
        /// </summary>
        public static IEnumerable<CatalogFilter<DeviceViewModel>> GetAllCommissioningDevicesToConfigureFilters()
        {
            yield return devicesToConfigureCategoryComboFilter;
            yield return devicesToConfigureBusProtocolComboFilter;
            yield return devicesToConfigureStateComboFilter;
            yield return devicesToConfigureDomainComboFilter;
        }

        public static List<CatalogComboFilter<DeviceViewModel>> GetCommissioningDevicesToConfigureComboFilters()
        {
            // The list is filled only while it is empty. Repeated calls therefore do not add
            // duplicates, but if a caller clears the list it is filled again.
            if (devicesToConfigureComboFilters.Count == 0)
            {
                devicesToConfigureComboFilters.Add(devicesToConfigureCategoryComboFilter);
                devicesToConfigureComboFilters.Add(devicesToConfigureBusProtocolComboFilter);
                devicesToConfigureComboFilters.Add(devicesToConfigureStateComboFilter);
                devicesToConfigureComboFilters.Add(devicesToConfigureDomainComboFilter);
            }

            return devicesToConfigureComboFilters;
        }
        
        /// <summary>
        /// Returns the shared list, which this class never fills.
        /// </summary>
        public static List<CatalogCheckboxFilter<DeviceViewModel>> GetCommissioningDevicesToConfigureCheckboxFilters()
        {
            // Nothing for the moment
            return devicesToConfigureCheckboxFilters;
        }
        
        #endregion

        
        #region Devices configured filters

        /// <summary>
        /// This is a separate set of instances, so selections made on configured devices do not
        /// affect the devices-to-configure filters.
        /// </summary>
        private static readonly CommissioningCategoryComboFilter configuredDevicesCategoryComboFilter = new CommissioningCategoryComboFilter();
        private static readonly CommissioningBusProtocolComboFilter configuredDevicesBusProtocolComboFilter = new CommissioningBusProtocolComboFilter();
        private static readonly CommissioningStateComboFilter configuredDevicesStateComboFilter = new CommissioningStateComboFilter();
        private static readonly CommissioningDomainComboFilter configuredDevicesDomainComboFilter = new CommissioningDomainComboFilter();
        private static readonly List<CatalogComboFilter<DeviceViewModel>> configuredDevicesComboFilters = new List<CatalogComboFilter<DeviceViewModel>>();
        private static readonly List<CatalogCheckboxFilter<DeviceViewModel>> configuredDevicesCheckboxFilters = new List<CatalogCheckboxFilter<DeviceViewModel>>();

        /// <summary>
        /// Same order as the devices-to-configure set, but it uses the configured-devices
        /// instances.
        /// </summary>
        public static IEnumerable<CatalogFilter<DeviceViewModel>> GetAllCommissioningConfiguredDevicesFilters()
        {
            yield return configuredDevicesCategoryComboFilter;
            yield return configuredDevicesBusProtocolComboFilter;
            yield return configuredDevicesStateComboFilter;
            yield return configuredDevicesDomainComboFilter;
        }
        
        /// <summary>
        /// Filled lazily on the first call, in the same way as the devices-to-configure combo list.
        /// </summary>
        public static List<CatalogComboFilter<DeviceViewModel>> GetCommissioningConfiguredDevicesComboFilters()
        {
            if (configuredDevicesComboFilters.Count == 0)
            {
                configuredDevicesComboFilters.Add(configuredDevicesCategoryComboFilter);
                configuredDevicesComboFilters.Add(configuredDevicesBusProtocolComboFilter);
                configuredDevicesComboFilters.Add(configuredDevicesStateComboFilter);
                configuredDevicesComboFilters.Add(configuredDevicesDomainComboFilter);
            }

            return configuredDevicesComboFilters;
        }
        
        /// <summary>
        /// Returns the shared list, which this class never fills.
        /// </summary>
        public static List<CatalogCheckboxFilter<DeviceViewModel>> GetCommissioningConfiguredDevicesCheckboxFilters()
        {
            // Nothing for the moment
            return configuredDevicesCheckboxFilters;
        }
        
        #endregion

    }
}
