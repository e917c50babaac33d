/*
 * Finds KNX interfaces in two ways and turns each result into a DisplayConnectionInterface. USB
 * devices come from the Falcon USB enumerator. IP devices come from a discovery that runs only
 * when at least one network adapter of a supported kind is up. Both search methods catch every
 * exception, log it and return null instead of a partial list. The other two methods act on an
 * interface that has already been chosen: one writes a fixed individual address into a USB
 * device's local configuration, and the other shuts down a bus stored on the interface.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Knx.Bus.Common.KnxIp;
using NLog;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.Resources;
using Knx.Falcon.Sdk;

namespace JaldeMex.Omega.Services.Standalone
{
    public static class FalconHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region "USB"
        /// <summary>
        /// Enumerates all the FALCONs available on the USB bus.
        /// </summary>
        /// <returns></returns>
        public static List<DisplayConnectionInterface> EnumerateUsbDevices()
        {
            try
            {
                List<DisplayConnectionInterface> interfaces = new List<DisplayConnectionInterface>();

                // The Begin call gets no callback or state and goes straight into the End call,
                // which waits for it to finish, so enumeration runs synchronously on the calling
                // thread.
                foreach (var usbConnector in UsbDeviceEnumerator.EndGetAvailableInterfaces(UsbDeviceEnumerator.BeginGetAvailableInterfaces(null, null)))
                {
                    var ci = new DisplayConnectionInterface
                    {
                        Type = usbConnector.Name,
                        Name = usbConnector.Name
                    };

                    // Address is filled only when the device reports a preferred address;
                    // otherwise it stays null and the check below tags the entry with an error.
                    if (usbConnector.PreferredAddressToOpen.HasValue)
                    {
                        ci.Address = usbConnector.PreferredAddressToOpen.ToString();
                    }

                    ci.PreferredAddressToOpen = usbConnector.PreferredAddressToOpen;
                    ci.KnxManufacturerId = usbConnector.KnxManufacturerId;
                    ci.DevicePath = usbConnector.DevicePath;
                    ci.UsbConn = usbConnector;

                    // Devices with problems are still added, only marked through Error: a device
                    // reporting 0.0.0 gets the zero-address message and one reporting nothing gets
                    // the no-address message. InterfaceHelper.SelectInterface treats a non-empty
                    // Error as not usable.
                    if (ci.Address == null)
                    {
                        ci.Error = Resources_StandAlone.txtErrorUsbNoAddress;
                    }
                    else if (ci.Address == "0.0.0")
                    {
                        ci.Error = Resources_StandAlone.txtErrorUsbZeroAddress;
                    }

                    interfaces.Add(ci);
                }

                return interfaces;
            }
            catch (Exception e)
            {
                // A failure on any single device discards the entries already collected and
                // returns null; InterfaceHelper.FindInterfaces turns that null into an empty list.
                logger.Error("error while going through usb interfaces" + e.ToString());
                return null;
            }
        }
        #endregion // USB

        #region "IP"
        /// <summary>
        /// Returns all ethernet devices on the network useable.
        /// </summary>
        /// <returns></returns>
        public static List<DisplayConnectionInterface> GetEthernetDevices()
        {
            try
            {
                List<DisplayConnectionInterface> interfaces = new List<DisplayConnectionInterface>();

                // Check we have connected network interfaces
                int connectedInterfaces = 0;
                // connectedInterfaces gathers AdapterTypes flags with bitwise OR, one bit per kind
                // of adapter that is up, so several adapters of one kind set the same bit once.
                // Adapters that are down, or whose type has no case below (loopback, for
                // instance), add nothing.
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (networkInterfaces != null && networkInterfaces.Length > 0)
                {
                    foreach (NetworkInterface ni in networkInterfaces)
                    {
                        // Check we have internet connection (wired or wifi)
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            // Wired Ethernet variants map to Ethernet, 802.11 and WMAN map to
                            // Wifi, and PPP and the WWAN types map to Ppp.
                            switch (ni.NetworkInterfaceType)
                            {
                                case NetworkInterfaceType.Ethernet:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ethernet;
                                    break;
                                case NetworkInterfaceType.Ppp:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ppp;
                                    break;
                                case NetworkInterfaceType.Ethernet3Megabit:
                                case NetworkInterfaceType.FastEthernetT:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ethernet;
                                    break;
                                case NetworkInterfaceType.FastEthernetFx:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ethernet;
                                    break;
                                case NetworkInterfaceType.Wireless80211:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Wifi;
                                    break;
                                case NetworkInterfaceType.GigabitEthernet:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ethernet;
                                    break;
                                case NetworkInterfaceType.Wman:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Wifi;
                                    break;
                                case NetworkInterfaceType.Wwanpp:
                                case NetworkInterfaceType.Wwanpp2:
                                    connectedInterfaces = connectedInterfaces | (int)AdapterTypes.Ppp;
                                    break;
                            }
                        }
                    }
                }

                // Search for supporting device
                if (connectedInterfaces > 0)
                {
                    // When no flag was set, discovery is skipped and the method returns an empty
                    // list rather than null. When discovery runs, it searches on all three adapter
                    // kinds, not only the kinds seen above.
                    var discoveryClient = new DiscoveryClient(AdapterTypes.Ethernet | AdapterTypes.Wifi | AdapterTypes.Ppp);

                    // Discovery runs for three seconds. The progress callback only logs each
                    // device as it is reported; the result comes from EndDiscover.
                    var asyncResult = discoveryClient.BeginDiscover(TimeSpan.FromSeconds(3), (progress) =>
                    {
                        if (progress.Info != null)
                        {
                            var ci = progress.Info;
                            logger.Info($"Device detected: {ci.IndividualAddress}");
                        }
                    });

                    // EndDiscover blocks until discovery finishes and returns every connector
                    // found.
                    var connectorsInfo = discoveryClient.EndDiscover(asyncResult);

                    foreach (var connInfo in connectorsInfo)
                    {
                        var ci = new DisplayConnectionInterface
                        {
                            Name = connInfo.FriendlyName,
                        };

                        // Address and Server both hold the device IP as text and stay null when no
                        // IP address was reported.
                        if (connInfo.IpAddress != null)
                        {
                            ci.Address = connInfo.IpAddress.ToString();
                            ci.Server = connInfo.IpAddress.ToString();
                        }

                        ci.IndividualAddress = connInfo.IndividualAddress;
                        ci.MulticastAddress = connInfo.MulticastAddress;
                        ci.IpAddress = connInfo.IpAddress;
                        ci.MacAddress = connInfo.MacAddress;
                        ci.LocalAddress = connInfo.LocalAddress.ToString();
                        ci.Port = connInfo.IpPort;

                        // Every discovered device is labelled Ethernet, whatever adapter kind it
                        // was found on, while USB entries use the device name as Type.
                        ci.Type = "Ethernet";
                        interfaces.Add(ci);
                    }
                }

                return interfaces;
            }
            catch (Exception e)
            {
                logger.Error("error while going through ethernet interfaces" + e.ToString());
                return null;
            }
        }
        #endregion // IP

        /// <summary>
        /// Opens a temporary bus on the interface's USB connector and reads its local
        /// configuration. It replaces only the individual address with 1.1.255 and writes the
        /// configuration back, so other settings keep their values. It reads only UsbConn, which in
        /// this file is set only by EnumerateUsbDevices. The using block disposes the bus on both
        /// the return path and the exception path. Any failure is logged and reported as false.
        /// </summary>
        public static bool SetIndividualAddress(DisplayConnectionInterface connectionInterface)
        {
            try
            {
                using (var bus = new Bus(connectionInterface.UsbConn))
                {
                    bus.Connect();
                    var config = bus.GetLocalConfiguration();
                    config.Address = new Knx.Bus.Common.IndividualAddress("1.1.255");
                    bus.SetLocalConfiguration(config);
                    // This line runs only after SetLocalConfiguration returns, so a failed write
                    // leaves the stored value unchanged. This literal and the one above must
                    // change together.
                    EtsManager.CurrentPreferredAddressToOpen = "1.1.255";
                    return true;
                }
            }
            catch (Exception e)
            { logger.Error("error in set local conf in ets Param" + e.ToString()); return false; }
        }

        /// <summary>
        /// Does nothing when there is no interface or no bus attached; otherwise it disconnects
        /// before it disposes.
        /// </summary>
        public static void CloseBus(DisplayConnectionInterface selectedInterface)
        {
            if (selectedInterface != null && selectedInterface.Bus != null)
            {
                selectedInterface.Bus.Disconnect();
                selectedInterface.Bus.Dispose();
            }
        }
    }
}
