using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.ChannelTypes;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Kind of a function: Bus (a bus device's channel) or Power (a load). ObjectInput names a
	/// command source, Channel what is commanded, where callers ask for members by role.
	/// </summary>
	public enum FunctionType
	{
		Undefined,
		ProgramCommon,
		ObjectInput,
		Channel,
		Power,
		Bus
	}

	/// <summary>
	/// Which way a function talks in a link: Input (a source: push button, sensor) sends commands,
	/// Output (a destination: actuator output, load) receives them, Bidirectional does both
	/// (hard-wired channels).
	/// </summary>
	public enum FunctionDirection
	{
		Input,
		Source = Input,
		Output,
		Destination = Output,
		Bidirectional
	}

	/// <summary>
	/// A function of a device that links join: a channel of a bus device or a load. Dpt is the main
	/// KNX datapoint type it speaks ("1.001").
	/// </summary>
	public interface IFunction
	{
		string Id { get; }
		string Name { get; }
		FunctionType FunctionType { get; }
		FunctionDirection Direction { get; }
		string Dpt { get; }
		AbstractDevice Device { get; }
		Channel Channel { get; }
		string ChannelId { get; }
		string PresetId { get; set; }
		ChannelTypePreset Preset { get; }
		IEnumerable<BusParameter> GetParameters(bool onlyVisible);
		AbstractDevice GetDevice();
		IEnumerable<Datapoint> GetDatapoints();
		IReadOnlyCollection<Link> GetLinks();
		bool IsInLink();
		bool IsInLink(LinkMemberType memberType);
		bool IsLinkable(IFunction other);
		void Save();
	}

	/// <summary>
	/// What bus functions and loads share: their channel, preset and links.
	/// </summary>
	public static class FunctionRules
	{
		/// <summary>
		/// Two functions can be linked when one can send what the other receives (a source and a
		/// destination, or either bidirectional), they are not the same, and they share a main
		/// datapoint type.
		/// </summary>
		public static bool IsLinkable(IFunction a, IFunction b)
		{
			if (a == null || b == null || a == b || a.Id == b.Id)
			{
				return false;
			}
			if (a.Direction == b.Direction && a.Direction != FunctionDirection.Bidirectional)
			{
				return false;
			}
			var typesA = a.GetDatapoints().Select(d => d.MainCC.MainType).Where(t => t != null).ToList();
			return b.GetDatapoints().Any(d => typesA.Contains(d.MainCC.MainType));
		}

		internal static IReadOnlyCollection<Link> LinksOf(IFunction function)
		{
			var domain = function.Device?.Domain;
			if (domain == null)
			{
				return new List<Link>();
			}
			return Domain.Flatten(domain.GetRoot()).SelectMany(d => d.Links).Where(l => l.Members.Any(m => m.Function == function)).ToList();
		}

		internal static bool IsInLink(IFunction function, LinkMemberType memberType)
		{
			return LinksOf(function).Any(l => l.Members.Any(m => m.Function == function && m.MemberType == memberType));
		}

		internal static FunctionDirection DirectionOf(Channel channel)
		{
			switch (channel?.Type?.Direction)
			{
				case "Input":
				case "Source":
					return FunctionDirection.Input;
				case "Bidirectional":
					return FunctionDirection.Bidirectional;
				default:
					return FunctionDirection.Output;
			}
		}
	}

	/// <summary>
	/// A function built on a channel of its device's product.
	/// </summary>
	[JsonObject(IsReference = true)]
	public abstract class AbstractFunction : IFunction
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string ChannelId { get; set; }
		public string PresetId { get; set; }
		public AbstractDevice Device { get; set; }
		public List<BusParameter> Parameters { get; set; } = new List<BusParameter>();
		public List<PanelConnector> PanelConnectors { get; set; } = new List<PanelConnector>();

		/// <summary>
		/// A channel type id other than the channel's own, after AdaptFunctionToPowerDevice switched the mode.
		/// </summary>
		public string ChannelTypeId { get; set; }

		public abstract FunctionType FunctionType { get; }

		[JsonIgnore]
		public virtual Channel Channel
		{
			get
			{
				var channel = (Device as BusDevice)?.CatalogProduct?.Channels.FirstOrDefault(c => c.Id == ChannelId);
				if (channel == null || ChannelTypeId == null || channel.Type.Id == ChannelTypeId)
				{
					return channel;
				}
				var type = Library.Catalog.LibraryManager.FindChannelType(ChannelTypeId);
				return type == null ? channel : new Channel { Id = channel.Id, Name = channel.Name, Type = type };
			}
		}

		[JsonIgnore]
		public FunctionDirection Direction => FunctionRules.DirectionOf(Channel);

		[JsonIgnore]
		public string Dpt => GetDatapoints().FirstOrDefault()?.MainCC.DPT;

		[JsonIgnore]
		public ChannelTypePreset Preset => Channel?.Type.Presets.FirstOrDefault(p => p.Id == PresetId);

		public IEnumerable<BusParameter> GetParameters(bool onlyVisible)
		{
			return onlyVisible ? Parameters.Where(p => p.IsVisible) : Parameters;
		}

		public AbstractDevice GetDevice()
		{
			return Device;
		}

		public IEnumerable<Datapoint> GetDatapoints()
		{
			return Channel?.Type.Datapoints ?? Enumerable.Empty<Datapoint>();
		}

		public IReadOnlyCollection<Link> GetLinks()
		{
			return FunctionRules.LinksOf(this);
		}

		public bool IsInLink()
		{
			return GetLinks().Count > 0;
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
		/// Connectors wiring this function to loads in a panel.
		/// </summary>
		public IEnumerable<PanelConnector> GetPanelConnectors()
		{
			return PanelConnectors.ToList();
		}

		public void Save()
		{
			(Device?.Domain?.GetRoot() as Installation)?.Save();
		}
	}

	/// <summary>
	/// A channel of a bus device.
	/// </summary>
	public class BusFunction : AbstractFunction
	{
		/// <summary>
		/// Bus for a channel; ObjectInput or ProgramCommon for a device's bare objects and program.
		/// </summary>
		public FunctionType Kind { get; set; } = FunctionType.Bus;

		public override FunctionType FunctionType => Kind;

		[JsonIgnore]
		public string FunctionId => Id;

		/// <summary>
		/// The group addresses given to this function's datapoints; with onlyLinked those of links only.
		/// </summary>
		public IEnumerable<GroupAddress> GetGroupAddresses(bool onlyLinked)
		{
			var installation = Device?.Domain?.GetRoot() as Installation;
			if (installation == null)
			{
				return Enumerable.Empty<GroupAddress>();
			}
			return installation.GroupAddresses.Where(g => g.Function == this && (!onlyLinked || g.Link != null)).ToList();
		}
	}
}
