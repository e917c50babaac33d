using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A powered load (light, blind, socket ...) placed in a domain. It is its own (power) function:
	/// links join it, and an actuator channel in a panel drives it.
	/// </summary>
	public class PowerDevice : AbstractDevice, IFunction
	{
		public string ProductId { get; set; }
		public string PresetId { get; set; }

		/// <summary>
		/// The load model, from the library's power products.
		/// </summary>
		public Product Product { get; set; }

		/// <summary>
		/// The panel the load is wired in, null while none.
		/// </summary>
		public Domain Panel { get; set; }

		/// <summary>
		/// The real load this one stands for (a DALI group of a gateway's load), or itself.
		/// </summary>
		public AbstractDevice Device { get; set; }

		/// <summary>
		/// The actuator channel the load is wired to, null while unconnected.
		/// </summary>
		public IFunction ConnectedChannel { get; set; }

		public List<BusParameter> Parameters { get; set; } = new List<BusParameter>();

		[JsonIgnore]
		public Product CatalogEntry => Product;

		string IFunction.Id => "power." + Id;

		FunctionType IFunction.FunctionType => FunctionType.Power;

		[JsonIgnore]
		public FunctionDirection Direction => FunctionDirection.Output;

		[JsonIgnore]
		public Channel Channel => Product?.Channels.FirstOrDefault();

		[JsonIgnore]
		public string ChannelId => Channel?.Id;

		[JsonIgnore]
		public ChannelTypePreset Preset => Channel?.Type.Presets.FirstOrDefault(p => p.Id == PresetId);

		[JsonIgnore]
		public string Dpt => GetDatapoints().FirstOrDefault()?.MainCC.DPT;

		AbstractDevice IFunction.Device => Device ?? this;

		public override IReadOnlyCollection<IFunction> GetFunctions()
		{
			return new List<IFunction> { this };
		}

		public IEnumerable<BusParameter> GetParameters(bool onlyVisible)
		{
			return onlyVisible ? Parameters.Where(p => p.IsVisible) : Parameters;
		}

		public AbstractDevice GetDevice()
		{
			return this;
		}

		public IEnumerable<Datapoint> GetDatapoints()
		{
			return Channel?.Type.Datapoints ?? Enumerable.Empty<Datapoint>();
		}

		IReadOnlyCollection<Link> IFunction.GetLinks()
		{
			return FunctionRules.LinksOf(this);
		}

		public bool IsInLink()
		{
			return FunctionRules.LinksOf(this).Count > 0;
		}

		public bool IsInLink(LinkMemberType memberType)
		{
			return FunctionRules.IsInLink(this, memberType);
		}

		public bool IsLinkable(IFunction other)
		{
			return FunctionRules.IsLinkable(this, other);
		}

		/// <summary>
		/// The actuator channels the load is wired to.
		/// </summary>
		public List<IFunction> GetConnectedFunctions()
		{
			return ConnectedChannel == null ? new List<IFunction>() : new List<IFunction> { ConnectedChannel };
		}

		public void Save()
		{
			(Domain?.GetRoot() as Installation)?.Save();
		}
	}
}
