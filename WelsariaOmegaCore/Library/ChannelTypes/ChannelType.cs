using System.Collections.Generic;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.ChannelTypes
{
	/// <summary>
	/// How a channel type takes part in KNX scenes: None, or the scene slots its function offers.
	/// </summary>
	public enum SceneType
	{
		None,
		Knx
	}

	/// <summary>
	/// A channel of a product (an actuator output, a push button rocker, a load's power input).
	/// </summary>
	public class Channel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public ChannelType Type { get; set; } = new ChannelType();

		public string Label()
		{
			return LocalizationLabel.Of(Name, Id);
		}
	}

	/// <summary>
	/// What a channel is: its direction, datapoints, presets and (for actuator channels) the load
	/// kinds it can drive. Scene slots are how many KNX scenes its function can store.
	/// </summary>
	public class ChannelType
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Direction { get; set; } = "Destination";
		public SceneType SceneType { get; set; }
		public int SceneSlots { get; set; }
		public List<Datapoint> Datapoints { get; set; } = new List<Datapoint>();
		public List<ChannelTypePreset> Presets { get; set; } = new List<ChannelTypePreset>();

		/// <summary>
		/// Parameters of the channel with their default values; each function made on the channel
		/// gets its own copy.
		/// </summary>
		public List<Model.BusParameter> Parameters { get; set; } = new List<Model.BusParameter>();

		/// <summary>
		/// Load kinds (PowerDeviceType names) an actuator channel of this type can drive.
		/// </summary>
		public List<string> PowerDeviceTypes { get; set; } = new List<string>();

		/// <summary>
		/// Modes the channel can be switched to (ids of other channel types), with AdaptFunctionToPowerDevice.
		/// </summary>
		public List<string> AlternateTypes { get; set; } = new List<string>();
	}

	/// <summary>
	/// A group object of a channel: its id ("Switch", "Dim", "SN"...) and its main datapoint type.
	/// </summary>
	public class Datapoint
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public MainCC MainCC { get; set; } = new MainCC();
		public bool IsInput { get; set; }
		public bool IsOutput { get; set; }

		/// <summary>
		/// A status object the controller watches (supervision group address).
		/// </summary>
		public bool IsSupervision { get; set; }
	}

	/// <summary>
	/// Main datapoint type: DPT "1.001" and its abbreviation ("SW", "DIM", "SN").
	/// </summary>
	public class MainCC
	{
		public string DPT { get; set; }
		public string Abbrev { get; set; }

		[JsonIgnore]
		public string MainType => DPT == null ? null : DPT.Split('.')[0];
	}

	/// <summary>
	/// A ready-made setting of a channel: its parameter values. IsScene marks presets for scene
	/// links; IsAuto presets are offered when linking; IsDefault is applied on creation.
	/// Compatible lists the preset ids of other channel types it works with in a link.
	/// </summary>
	public class ChannelTypePreset
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsScene { get; set; }
		public bool IsDefault { get; set; }
		public bool IsAuto { get; set; }
		public ProductIcon Icon { get; set; } = new ProductIcon();
		public Dictionary<string, string> ParameterValues { get; set; } = new Dictionary<string, string>();
		public List<string> Compatible { get; set; } = new List<string>();

		public string Label()
		{
			return LocalizationLabel.Of(Name, Id);
		}
	}

	internal static class LocalizationLabel
	{
		internal static string Of(string name, string id)
		{
			return string.IsNullOrEmpty(name) ? id : name;
		}
	}
}
