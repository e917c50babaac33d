// Stands in for the KNX Falcon SDK: individual and group addresses.
using System;

namespace Knx.Bus.Common
{
	/// <summary>
	/// KNX individual address area.line.device (4, 4 and 8 bits). Null or empty text is 0.0.0.
	/// </summary>
	public struct IndividualAddress : IEquatable<IndividualAddress>
	{
		private readonly ushort value;

		public IndividualAddress(string address)
		{
			value = 0;
			if (string.IsNullOrEmpty(address))
			{
				return;
			}

			string[] parts = address.Split('.');
			if (parts.Length != 3 || !byte.TryParse(parts[0], out byte area) || !byte.TryParse(parts[1], out byte line) || !byte.TryParse(parts[2], out byte device) || area > 15 || line > 15)
			{
				throw new FormatException("Invalid individual address: " + address);
			}

			value = (ushort)((area << 12) | (line << 8) | device);
		}

		public static implicit operator IndividualAddress(string address) => new IndividualAddress(address);

		public static explicit operator string(IndividualAddress address) => address.ToString();

		public bool Equals(IndividualAddress other) => value == other.value;

		public override bool Equals(object obj) => obj is IndividualAddress other && Equals(other);

		public override int GetHashCode() => value;

		public override string ToString() => $"{value >> 12}.{(value >> 8) & 0x0F}.{value & 0xFF}";
	}

	/// <summary>
	/// KNX group address main/middle/sub (5, 3 and 8 bits).
	/// </summary>
	public struct GroupAddress
	{
		private readonly ushort value;

		public GroupAddress(string address)
		{
			string[] parts = (address ?? string.Empty).Split('/');
			if (parts.Length != 3 || !byte.TryParse(parts[0], out byte main) || !byte.TryParse(parts[1], out byte middle) || !byte.TryParse(parts[2], out byte sub) || main > 31 || middle > 7)
			{
				throw new FormatException("Invalid group address: " + address);
			}

			value = (ushort)((main << 11) | (middle << 8) | sub);
		}

		public override string ToString() => $"{value >> 11}/{(value >> 8) & 0x07}/{value & 0xFF}";
	}
}
