using System.Collections.Generic;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Helpers
{
    /// <summary>
    /// The installation's KNX devices as the diagnostic tools list them, and the one that stands
    /// at a bus address.
    /// </summary>
    public static class DevicesHelper
    {
        /// <summary>
        /// Every device of the installation that has an individual address (KNX devices and panel
        /// actuators); withIcon loads each one's picture.
        /// </summary>
        public static List<BusDevice> GetInstallationDevices(Installation installation, bool withIcon)
        {
            return installation.GetBusDevices()
                .Select(d => ToBusDevice(d, withIcon))
                .Where(d => d != null)
                .ToList();
        }

        /// <summary>
        /// The device planned at the address whose mask version and serial number (where the
        /// project knows them) are those read from the bus; null when none is.
        /// </summary>
        public static BusDevice GetInstallationDevice(Installation installation, string individualAddress, ushort maskVersion, byte[] serialNumber, bool withIcon)
        {
            return GetInstallationDevices(installation, withIcon).FirstOrDefault(d =>
                d.Address == individualAddress &&
                (d.MaskVersion == 0 || d.MaskVersion == maskVersion) &&
                (d.SerialNumber == null || serialNumber == null || d.SerialNumber.SequenceEqual(serialNumber)));
        }

        /// <summary>
        /// The device planned at the address; null when none is.
        /// </summary>
        public static BusDevice GetInstallationDevice(Installation installation, string individualAddress)
        {
            return GetInstallationDevices(installation, false).FirstOrDefault(d => d.Address == individualAddress);
        }

        private static BusDevice ToBusDevice(Welsaria.Omega.Core.Model.BusDevice device, bool withIcon)
        {
            if (!(device.PhysicalDevice is SModeDevice sModeDevice) || !sModeDevice.IndividualAddress.HasValue)
            {
                return null;
            }

            int address = sModeDevice.IndividualAddress.Value;
            var busDevice = new BusDevice
            {
                Name = device.Name,
                Address = $"{address >> 12}.{(address >> 8) & 0x0F}.{address & 0xFF}",
                Label = device.CatalogProduct?.Name,
                ModelLabel = device.CatalogProduct?.Model,
                ParentName = device.Domain?.Name,
                CoreDevice = device,
                BusState = device.BusState,
                MaskVersion = sModeDevice.MaskVersion ?? 0,
                SerialNumber = sModeDevice.SerialNumber
            };
            if (withIcon)
            {
                LoadIcon(busDevice, device);
            }
            return busDevice;
        }

        /// <summary>
        /// Apart, so that listing devices without their pictures loads no WPF type.
        /// </summary>
        private static void LoadIcon(BusDevice busDevice, Welsaria.Omega.Core.Model.BusDevice device)
        {
            busDevice.Icon = ProductImageHelper.LoadImage(device.CatalogProduct?.References.FirstOrDefault()?.Image, true, ImageSize.Small, true);
        }
    }
}
