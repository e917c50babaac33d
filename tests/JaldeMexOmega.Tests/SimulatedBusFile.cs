using System;
using System.IO;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Tests on the simulated bus share the process-wide KNX_SIM_BUS variable, so they run one at a time.
	/// </summary>
	[CollectionDefinition(Name)]
	public class SimulatedBusFile
	{
		public const string Name = "Simulated bus";

		/// <summary>Writes the bus description into a new temp file and points KNX_SIM_BUS at it.</summary>
		public static void Use(string json)
		{
			string path = Path.Combine(Path.GetTempPath(), "knx-bus-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, json);
			Environment.SetEnvironmentVariable("KNX_SIM_BUS", path);
		}
	}
}
