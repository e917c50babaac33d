/*
 * Collects KNX interfaces from FalconHelper and picks one automatically when the choice is
 * unambiguous. It also builds a Falcon Bus for a chosen interface, over USB or IP tunneling.
 * SelectedInterface holds the chosen interface as static shared state.
 */
using System.Collections.Generic;
using System.Linq;
using Knx.Bus.Common.Configuration;
using Knx.Falcon.Sdk;
using JaldeMex.Omega.Services.Standalone.EtsManagement;

namespace JaldeMex.Omega.Services.Standalone
{
    public static class InterfaceHelper
    {
        public const string InterfaceBlobId = "InterfaceBlobId";
        public static DisplayConnectionInterface SelectedInterface { get; set; }

        /// <summary>
        /// Finds KNX interfaces usable on USB and IP networks
        /// </summary>
        /// <returns></returns>
        public static List<DisplayConnectionInterface> FindInterfaces()
        {
            // USB entries come first, followed by IP entries. A null from either search is treated
            // as no devices, so the combined list is never null.
            var interfaces = FalconHelper.EnumerateUsbDevices();
            if (interfaces == null)
            {
                interfaces = new List<DisplayConnectionInterface>();
            }
            var ipInterfaces = FalconHelper.GetEthernetDevices();
            if (ipInterfaces != null) { interfaces.AddRange(ipInterfaces); }

            return interfaces;
        }

        public static DisplayConnectionInterface SelectInterface()
        {
            var interfaces = FindInterfaces();
            if (interfaces == null) { return null; }
            // An interface is returned only when exactly one was found and it has no Error. With
            // none, several, or a single flagged one, such as a USB device at 0.0.0, null tells
            // the caller the user must choose.
            if (interfaces.Count == 1 && string.IsNullOrEmpty(interfaces.First().Error)) { return interfaces.First(); }
            return null; // more than one option user must select - or nothing at all
        }

        /// <summary>
        /// A non-null UsbConn selects the USB path. Otherwise the tunneling parameters come from
        /// Address and Port, as filled by GetEthernetDevices, plus UseNat. The bus is returned
        /// without being connected, and the caller disposes it.
        /// </summary>
        public static Bus GetBusFromInterface(DisplayConnectionInterface connInterface)
        {
            Bus bus = null;
            if (connInterface.UsbConn != null)
            {
                bus = new Bus(connInterface.UsbConn);
            }
            else
            {
                bus = new Bus(new KnxIpTunnelingConnectorParameters(connInterface.Address, connInterface.Port, connInterface.UseNat));
            }
            return bus;
        }
    }
}
