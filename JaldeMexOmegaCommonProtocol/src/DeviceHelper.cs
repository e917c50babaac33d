/*
 * Static helper whose methods each forward their arguments, as received, to the matching
 * DomainDesigner call and return the BusDevice it produces, so callers can copy, create or extend
 * devices without referring to DomainDesigner directly.
 */
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.CommonProtocol
{
    public static class DeviceHelper
    {
        public static BusDevice CopyDevice(Domain domain, BusDevice device, Line line, int segment)
        {
            return DomainDesigner.CopyKnxDevice(domain, device, line, segment);
        }

        /// <summary>
        /// ia defaults to null and is passed on unchanged, so DomainDesigner decides how a missing
        /// value is handled.
        /// </summary>
        public static BusDevice CreateDevice(Domain domain, CatalogProduct prod, string name, Line line, int segment, int? ia = null)
        {
            return DomainDesigner.CreateKnxDevice(domain, prod, name, line, segment, ia);
        }

        public static BusDevice CreateDeviceExtension(Domain domain, CatalogProduct prod, string name, BusDevice master, ActivationProcessor proc = null)
        {
            return DomainDesigner.CreateExtensionDevice(domain, prod, name, master, proc);
        }
    }
}
