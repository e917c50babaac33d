/*
 * Contract for types that copy a bus device onto a line segment.
 */
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.CommonProtocol
{
    public interface IDevice
    {
        BusDevice CopyDevice(Domain domain, BusDevice device, Line line, int segment);
    }
}
