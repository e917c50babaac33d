using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// What the composition of a panel prefers: the manufacturers whose actuators it takes (all
	/// when empty) and, per load kind (PowerDeviceType name), how many spare channels to leave.
	/// </summary>
	public class PanelBuilderPreferences
	{
		public List<string> Manufacturers { get; set; } = new List<string>();
		public Dictionary<string, int> Spares { get; set; } = new Dictionary<string, int>();
	}

	/// <summary>
	/// How far a composition is: loads handled of all.
	/// </summary>
	public class PanelCompositionProgress
	{
		public int Total { get; set; }
		public int Done { get; set; }
	}

	/// <summary>
	/// Composes the actuators of a panel for its loads: each load goes to a free channel of an
	/// actuator of the panel that drives its kind; where none is free, the catalog's actuator
	/// (Optimus) driving that kind with the most such channels is added. Spares keep channels
	/// free per kind. Loads no actuator can drive stay unconnected.
	/// </summary>
	public class PanelBuilder
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private readonly Domain panel;
		private readonly PanelBuilderPreferences preferences;
		private readonly List<BusDevice> createdDevices = new List<BusDevice>();

		public PanelBuilder(Domain panel, PanelBuilderPreferences preferences)
		{
			this.panel = panel;
			this.preferences = preferences ?? new PanelBuilderPreferences();
		}

		/// <summary>
		/// Product ids the composition never adds.
		/// </summary>
		public IEnumerable<string> ExcludedCatalogProducts { get; set; } = new List<string>();

		public IEnumerable<BusDevice> CreatedDevices => createdDevices;

		public void Compose(List<PowerDevice> loads, CancellationToken token, PanelCompositionProgress progress)
		{
			progress = progress ?? new PanelCompositionProgress();
			progress.Total = loads.Count;
			foreach (var group in loads.Where(l => l.Product != null).GroupBy(l => l.Product.PowerDeviceType))
			{
				string kind = group.Key.ToString();
				int spares = preferences.Spares.TryGetValue(kind, out int s) ? s : 0;
				var pending = group.ToList();
				while (pending.Count > 0)
				{
					token.ThrowIfCancellationRequested();
					var free = FreeChannels(kind);
					if (free.Count < pending.Count + spares)
					{
						var product = ChooseActuator(kind);
						if (product == null)
						{
							logger.Warn("No actuator for loads of kind " + kind);
							// What is free is used; the rest stays unconnected.
							free = FreeChannels(kind);
							foreach (var pair in pending.Zip(free, (l, f) => new { l, f }))
							{
								Connect(pair.l, pair.f);
								progress.Done++;
							}
							break;
						}
						var device = DomainDesigner.CreateBusDevice(panel, product, product.Model);
						createdDevices.Add(device);
						continue;
					}
					foreach (var pair in pending.Zip(free, (l, f) => new { l, f }))
					{
						Connect(pair.l, pair.f);
						progress.Done++;
					}
					pending.Clear();
				}
			}
			DomainDesigner.ModifyDomain(panel);
		}

		private void Connect(PowerDevice load, IFunction function)
		{
			PowerDesigner.SetPanel(load, panel);
			var connector = PanelDesigner.CreatePanelConnector(panel);
			PanelDesigner.CreateConnection(connector, load, null);
			PanelDesigner.CreateConnection(connector, function, null);
		}

		private List<IFunction> FreeChannels(string kind)
		{
			return panel.GetBusDevices().SelectMany(d => d.GetFunctions()).OfType<AbstractFunction>()
				.Where(f => f.PanelConnectors.Count == 0 && f.Channel != null && f.Channel.Type.PowerDeviceTypes.Contains(kind))
				.Cast<IFunction>().ToList();
		}

		private CatalogProduct ChooseActuator(string kind)
		{
			var excluded = (ExcludedCatalogProducts ?? Enumerable.Empty<string>()).ToList();
			return LibraryManager.Catalog
				.Where(p => p.BusType == BusType.Optimus && !excluded.Contains(p.Id))
				.Where(p => preferences.Manufacturers.Count == 0 || preferences.Manufacturers.Contains(p.Manufacturer))
				.Select(p => new { p, n = p.Channels.Count(c => c.Type.PowerDeviceTypes.Contains(kind)) })
				.Where(x => x.n > 0).OrderByDescending(x => x.n).ThenBy(x => x.p.Id).Select(x => x.p).FirstOrDefault();
		}
	}
}
