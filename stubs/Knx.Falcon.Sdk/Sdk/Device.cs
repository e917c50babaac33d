// Stands in for the KNX Falcon SDK: a device opened on the bus, read and written through the
// simulated bus (see Knx.Falcon.SimulatedBus).
using System;
using Knx.Bus.Common;
using Knx.Falcon;

namespace Knx.Falcon.Sdk
{
	public class Device : IDisposable
	{
		private readonly SimulatedBus bus;
		private readonly IndividualAddress address;
		private bool disposed;

		internal Device(SimulatedBus bus, IndividualAddress address)
		{
			this.bus = bus;
			this.address = address;
		}

		public ushort MaskVersion => Bus().GetMaskVersion(address);

		public byte[] ReadMemory(ushort memoryAddress, int length)
		{
			return Bus().ReadMemory(address, memoryAddress, length);
		}

		public void WriteMemory(ushort memoryAddress, byte[] data)
		{
			Bus().WriteMemory(address, memoryAddress, data);
		}

		/// <summary>Reads the first element of the property.</summary>
		public byte[] ReadProperty(byte objectIndex, byte propertyId, PropertyDataType dataType)
		{
			return Bus().ReadProperty(address, objectIndex, propertyId, ElementSize(dataType), 1, 1);
		}

		/// <summary>Reads count elements from startIndex (numbered from 1), reporting each one read.</summary>
		public byte[] ReadProperty(byte objectIndex, byte propertyId, PropertyDataType dataType, ushort startIndex, ushort count, Action<OperationProgress> progress)
		{
			int size = ElementSize(dataType);
			var data = new byte[count * size];
			for (int i = 0; i < count; i++)
			{
				Bus().ReadProperty(address, objectIndex, propertyId, size, startIndex + i, 1).CopyTo(data, i * size);
				Report(progress, i + 1, count);
			}
			return data;
		}

		/// <summary>Writes count elements from startIndex; verify reads them back and throws VerifyDataMismatchException when they differ.</summary>
		public void WriteProperty(byte objectIndex, byte propertyId, PropertyDataType dataType, ushort startIndex, ushort count, byte[] data, bool verify, Action<OperationProgress> progress)
		{
			Bus().WriteProperty(address, objectIndex, propertyId, ElementSize(dataType), startIndex, count, data, verify);
			Report(progress, count, count);
		}

		public void Dispose()
		{
			disposed = true;
		}

		private static void Report(Action<OperationProgress> progress, int current, int total)
		{
			progress?.Invoke(new OperationProgress { Current = current, Percentage = current * 100.0 / total, CanBeCanceled = false, IsCompleted = current == total });
		}

		private SimulatedBus Bus()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(nameof(Device));
			}
			return bus;
		}

		private static int ElementSize(PropertyDataType dataType)
		{
			switch (dataType)
			{
				case PropertyDataType.Generic02:
					return 2;
				case PropertyDataType.Generic03:
					return 3;
				case PropertyDataType.Generic04:
					return 4;
				case PropertyDataType.Generic05:
					return 5;
				case PropertyDataType.PDT_GENERIC_06:
					return 6;
				default:
					return 1;
			}
		}
	}
}
