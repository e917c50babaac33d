using System;

namespace JaldeMex.Omega.Services.KnxTopology.Exceptions
{
	/// <summary>A line holds more devices than KnxTopologyManager.MaxParticipants.</summary>
	public class MaxParticipantsTopologyException : Exception
	{
	}

	/// <summary>The power supplies are fewer than the segments the devices need.</summary>
	public class MaxPowerTopologyException : Exception
	{
	}

	/// <summary>KNX devices with no power supply in the installation.</summary>
	public class NoMatchingPowerSuppliesException : Exception
	{
	}

	/// <summary>More power supplies than segments.</summary>
	public class RedundantPowerSuppliesException : Exception
	{
	}

	/// <summary>A device whose product is missing from the catalog.</summary>
	public class MissingModelTopologyException : Exception
	{
		public string Model { get; }

		public MissingModelTopologyException(string model)
		{
			Model = model;
		}
	}
}
