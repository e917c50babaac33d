// Stands in for the KNX Falcon SDK: lists the USB interfaces of the simulated bus.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Knx.Bus.Common.Configuration;
using Knx.Falcon;

namespace Knx.Falcon.Sdk
{
	public static class UsbDeviceEnumerator
	{
		public static IAsyncResult BeginGetAvailableInterfaces(AsyncCallback callback, object state)
		{
			var task = Task.Run(() => SimulatedBus.Current.EnumerateUsbInterfaces());
			if (callback != null)
			{
				task.ContinueWith(t => callback(t));
			}
			return task;
		}

		public static IEnumerable<UsbConnectorParameters> EndGetAvailableInterfaces(IAsyncResult asyncResult)
		{
			return ((Task<List<UsbConnectorParameters>>)asyncResult).GetAwaiter().GetResult();
		}
	}
}
