/*
 * Runs commissioning checks over an installation and returns each failure as a tuple that pairs
 * the offending item with one of six shared error instances. The device checks report loads that
 * have no power link or no power connection, and KNX bus devices that have no links. The link
 * checks report incompatible functions and incomplete links. The parameter check reports two-byte
 * unsigned range parameters whose value is missing, unparsable or out of range. Every check
 * returns an empty list for a null installation, and the link check also deletes some links from
 * the installation before it reports.
 */
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using ParameterTypes = Welsaria.Omega.Core.Library.ParameterTypes;

namespace JaldeMex.Omega.Services.Commissioning
{
    public static class DesignAndPanelStatusCheckingManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only the unlinked load and unlinked device entries are non-critical; the other four are
        /// critical. Each entry is a single instance shared by every result tuple that uses it.
        /// </summary>
        public static DesignAndPanelError UnlinkedLoadError = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.UnlinkedLoad, false);
        public static DesignAndPanelError UnlinkedDeviceWarning = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.UnlinkedDevice, false);
        public static DesignAndPanelError UnconnectedLoadError = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.UnconnectedLoad, true);
        public static DesignAndPanelError IncompatibleLinkError = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.IncompatibleLink, true);
        public static DesignAndPanelError IncompleteLinkError = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.IncompleteLink, true);
        public static DesignAndPanelError ValueOutOfRangeError = new DesignAndPanelError(DesignAndPanelError.DesignAndPanelErrorType.ValueOutOfRange, true);

        public static IList<Tuple<AbstractDevice, DesignAndPanelError>> CheckDesignAndPanelsDevices(Installation installation)
        {
            var result = new List<Tuple<AbstractDevice, DesignAndPanelError>>();

            if (installation == null)
            {
                return result;
            }

            IReadOnlyCollection<AbstractDevice> loads = installation.GetDevices(DeviceType.Load);
            var devices = installation.GetDevices(DeviceType.Bus);

            // Loads are looked up by id in the load list; if no load has that id, the tuple
            // carries a null device.
            foreach (int unlinkedLoadId in InstallationDesigner.CheckPowerLinked(installation))
            {
                var load = loads.FirstOrDefault(l => l.Id.Equals(unlinkedLoadId));
                result.Add(new Tuple<AbstractDevice, DesignAndPanelError>(load, UnlinkedLoadError));
            }

            foreach (BusDevice device in devices)
            {
                // A KNX bus device with zero links gets a warning unless it is a line coupler or
                // an IP coupler.
                if (device.GetLinks().Count == 0 && device.BusType == BusType.Knx && !BusDeviceDesigner.IsLineCoupler(device) && !BusDeviceDesigner.IsIpCoupler(device))
                {
                    result.Add(new Tuple<AbstractDevice, DesignAndPanelError>(device, UnlinkedDeviceWarning));
                }
            }

            // Unconnected loads are appended after both earlier groups, so the list is ordered by
            // check rather than by device.
            foreach (int unconnectedLoadId in InstallationDesigner.CheckPowerConnected(installation))
            {
                var load = loads.FirstOrDefault(l => l.Id.Equals(unconnectedLoadId));
                result.Add(new Tuple<AbstractDevice, DesignAndPanelError>(load, UnconnectedLoadError));
            }

            return result;
        }

        public static IList<Tuple<IFunction, Link, DesignAndPanelError>> CheckDesignAndPanelsLinks(Installation installation)
        {
            var result = new List<Tuple<IFunction, Link, DesignAndPanelError>>();

            if (installation == null)
            {
                return result;
            }

            // This first pass cleans up. An incomplete link counts as empty when none of its
            // ProgramCommon members has a function other than an object input; such a link is
            // found by id among its domain's links and deleted. Links without a domain are left
            // alone.
            foreach (var incompleteLink in InstallationDesigner.CheckLinkComplete(installation))
            {
                var domain = incompleteLink.Domain;
                if (domain != null)
                {
                    var members = incompleteLink.GetMembers(FunctionType.ProgramCommon);

                    bool isEmptyLink = true;
                    foreach (var linkMember in members)
                    {
                        IFunction function = linkMember.Function;
                        if (function != null && function.FunctionType != FunctionType.ObjectInput)
                        {
                            isEmptyLink = false;
                        }
                    }
                    if (isEmptyLink)
                    {
                        //if link is empty it should be deleted
                        Link deletedLink = domain.GetLinks().FirstOrDefault(l => l.Id == incompleteLink.Id);
                        if (deletedLink != null)
                        {
                            LinkDesigner.DeleteLink(domain, deletedLink);
                        }
                    }
                }
            }

            // Each incompatible link is reported together with the offending function.
            foreach (Tuple<IFunction, Link> incompatibleLink in InstallationDesigner.CheckFunctionCompatible(installation))
            {
                result.Add(new Tuple<IFunction, Link, DesignAndPanelError>(incompatibleLink.Item1, incompatibleLink.Item2, IncompatibleLinkError));
            }

            // The completeness check runs again after the deletions, so its second result is taken
            // from the updated installation. These entries have no single function, which is why
            // the first item is null.
            foreach (Link incompleteLink in InstallationDesigner.CheckLinkComplete(installation))
            {
                result.Add(new Tuple<IFunction, Link, DesignAndPanelError>(null, incompleteLink, IncompleteLinkError));
            }

            return result;
        }

        public static IList<Tuple<Domain, BusDevice, IFunction, BusParameter, object, object, DesignAndPanelError>> CheckParamaters(Installation installation)
        {
            var result = new List<Tuple<Domain, BusDevice, IFunction, BusParameter, object, object, DesignAndPanelError>>();
            if (installation == null)
            {
                return result;
            }
            foreach (Domain panel in installation.GetPanels(DomainType.ElectricalDistribution))
            {
                // Panels, devices, functions and parameters are walked in nested order, so results
                // come out grouped by panel and then by device.
                foreach (BusDevice device in panel.GetBusDevices(BusType.Undefined))
                {
                    foreach (IFunction function in device.GetFunctions())
                    {
                        foreach (BusParameter parameter in function.GetParameters(true))
                        {
                            var definition = parameter.Definition;

                            if (definition.Type != null && definition.Type.Type == ParameterTypes.ParameterTypeType.RangeParameter &&
                                definition.Type.RangeParameter.Format == ParameterTypes.DataFormat.TwoBytesUnsigned)
                            {
                                double minimum = definition.Type.RangeParameter.Min;
                                double maximum = definition.Type.RangeParameter.Max;

                                bool canBeParsed = double.TryParse(parameter.Value, out double value);

                                // An empty or null value and text that double.TryParse cannot read
                                // are both reported. The bounds are inclusive: with Min 0 and Max
                                // 100, the values 0 and 100 pass while 101 and -1 fail. Parsing
                                // follows the current culture.
                                if (string.IsNullOrEmpty(parameter.Value) || !canBeParsed || value < minimum || value > maximum)
                                {
                                    // The minimum and maximum travel as boxed doubles in the two
                                    // object slots.
                                    result.Add(new Tuple<Domain, BusDevice, IFunction, BusParameter, object, object, DesignAndPanelError>(panel, device, function, parameter, minimum, maximum, ValueOutOfRangeError));
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
