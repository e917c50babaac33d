using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Services.KnxTopology.Exceptions;

namespace JaldeMex.Omega.Services.KnxTopology
{
	/// <summary>
	/// The KNX topology of the open installation: its TP devices on their lines, numbered from 1.
	/// A line holds at most MaxParticipants devices; one power supply feeds a segment of
	/// SegmentParticipants devices (10 mA each from a 640 mA supply).
	/// </summary>
	public static class KnxTopologyManager
	{
		public const int MaxParticipants = 256;
		public const int SegmentParticipants = 64;

		/// <summary>
		/// The electrician's automatic topology: checks the models, the participants per line and
		/// the power supplies against the segments they need, then numbers the devices.
		/// </summary>
		public static void ExecuteElectricianTopology()
		{
			var installation = InstallationDesigner.GetInstallation();
			if (installation == null)
			{
				return;
			}
			var devices = TpDevices(installation);
			var missing = devices.FirstOrDefault(d => d.CatalogProduct == null);
			if (missing != null)
			{
				throw new MissingModelTopologyException(missing.ProductId);
			}
			var lines = devices.GroupBy(d => ((SModeDevice)d.PhysicalDevice).Line).ToList();
			if (lines.Any(l => l.Count() > MaxParticipants))
			{
				throw new MaxParticipantsTopologyException();
			}
			int segments = lines.Sum(l => (l.Count() + SegmentParticipants - 1) / SegmentParticipants);
			int powerSupplies = installation.GetBusDevices().Count(d => d.BusType == BusType.PowerSupply);
			if (segments > 0 && powerSupplies == 0)
			{
				throw new NoMatchingPowerSuppliesException();
			}
			if (powerSupplies < segments)
			{
				throw new MaxPowerTopologyException();
			}
			if (powerSupplies > segments)
			{
				throw new RedundantPowerSuppliesException();
			}
			Number(installation, devices, true);
		}

		/// <summary>
		/// The integrator's own topology kept: only devices without an address get the next free one
		/// on their line.
		/// </summary>
		public static void RefreshIntegratorTopology()
		{
			var installation = InstallationDesigner.GetInstallation();
			if (installation != null)
			{
				Number(installation, TpDevices(installation), false);
			}
		}

		private static List<BusDevice> TpDevices(Installation installation)
		{
			// Panel actuators are made without a line; they join line 0.0, where the Design screen
			// places its devices, so they are numbered and listed with an address.
			foreach (var smode in installation.GetBusDevices().Select(d => d.PhysicalDevice).OfType<SModeDevice>().Where(s => s.Line == null))
			{
				smode.Line = LineDesigner.CreateLine(installation, 0);
			}
			return installation.GetBusDevices().Where(d => d.PhysicalDevice is SModeDevice s && s.Line != null).ToList();
		}

		private static void Number(Installation installation, List<BusDevice> devices, bool withSegments)
		{
			foreach (var line in devices.Select(d => (SModeDevice)d.PhysicalDevice).GroupBy(s => s.Line))
			{
				var used = new HashSet<int>(line.Where(s => s.Ia.HasValue).Select(s => s.Ia.Value));
				int index = 0;
				foreach (var smode in line)
				{
					if (!smode.Ia.HasValue)
					{
						int ia = Enumerable.Range(1, 255).First(i => !used.Contains(i));
						used.Add(ia);
						smode.Ia = ia;
					}
					if (withSegments)
					{
						smode.Segment = index++ / SegmentParticipants;
					}
				}
			}
			installation.Save();
		}
	

		/// <summary>
		/// The open installation's line of that address, made when it has none.
		/// </summary>
		public static Line CreateLine(int lineAddress)
		{
			return LineDesigner.CreateLine(InstallationDesigner.GetInstallation(), lineAddress);
		}
	}
}
