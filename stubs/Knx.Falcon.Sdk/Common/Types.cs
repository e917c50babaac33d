// Stands in for the KNX Falcon SDK: enums and the group telegram event of Knx.Bus.Common.
using System;
using Knx.Bus.Common.GroupValues;

namespace Knx.Bus.Common
{
	public enum ConnectionModes
	{
		Control,
		Management,
		BusMonitor,
	}

	public enum BusConnectionStatus
	{
		Disconnected,
		Connected,
	}

	public enum Priority
	{
		System,
		Normal,
		Urgent,
		Low,
	}

	/// <summary>
	/// Property data types by their KNX PDT codes; each gives the byte size of one element.
	/// </summary>
	public enum PropertyDataType
	{
		Control = 0x00,
		Generic02 = 0x12,
		Generic03 = 0x13,
		Generic04 = 0x14,
		Generic05 = 0x15,
		PDT_GENERIC_06 = 0x16,
		PDT_BITSET8 = 0x33,
	}

	public class GroupValueEventArgs : EventArgs
	{
		public Priority TelegramPriority { get; set; }
		public IndividualAddress IndividualAddress { get; set; }
		public GroupAddress Address { get; set; }
		public GroupValue Value { get; set; }
		public bool IsConfirmation { get; set; }
		public bool IsRead { get; set; }
		public bool IsResponse { get; set; }
		public bool IsSecure { get; set; }
		public bool IsWrite { get; set; }
	}
}

namespace Knx.Bus.Common.GroupValues
{
	public class GroupValue
	{
		public GroupValue(byte[] value, int sizeInBit)
		{
			Value = value;
			SizeInBit = sizeInBit;
		}

		public int SizeInBit { get; }
		public byte[] Value { get; }
	}
}

namespace Knx.Bus.Common.Exceptions
{
	/// <summary>The interface named by the connector parameters is not there.</summary>
	public class ConnectorException : Exception
	{
		public ConnectorException(string message) : base(message) { }
	}

	/// <summary>The bus is not connected or the connection failed.</summary>
	public class ConnectionException : Exception
	{
		public ConnectionException(string message) : base(message) { }
	}

	/// <summary>A telegram could not be exchanged with the device.</summary>
	public class CommunicationException : Exception
	{
		public CommunicationException(string message) : base(message) { }
	}

	/// <summary>No device answers at the address.</summary>
	public class NoResponseReceivedException : Exception
	{
		public NoResponseReceivedException(string message) : base(message) { }
	}

	/// <summary>The device answered with a negative response (no such object, property, elements or memory).</summary>
	public class InvalidTelegramException : Exception
	{
		public InvalidTelegramException(string message) : base(message) { }
	}

	/// <summary>The data read back after a write differs from the data written.</summary>
	public class VerifyDataMismatchException : Exception
	{
		public VerifyDataMismatchException(string message) : base(message) { }
	}
}
