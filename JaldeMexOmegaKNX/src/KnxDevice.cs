/*
 * Fulfils IDevice for KNX by passing device copying straight to DomainDesigner.CopyKnxDevice.
 */
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.CommonProtocol;

namespace JaldeMex.Omega.KNX
{
	public class KnxDevice : IDevice
	{

		public BusDevice CopyDevice(Domain domain, BusDevice device, Line line, int segment)
		{
			// Arguments are forwarded unchecked and the designer's result is returned as is.
			return DomainDesigner.CopyKnxDevice(domain, device, line, segment);
		}
	}
}
