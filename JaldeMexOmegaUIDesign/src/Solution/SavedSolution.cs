using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Solution
{
	/// <summary>
	/// A saved solution: its devices with their plan positions, parameters and links, and the
	/// country catalogue it was built with (a product missing from the current catalogue is
	/// reported with both).
	/// </summary>
	public class SavedSolution
	{
		public string Name { get; set; }

		public string CountryCatalogLocalization { get; set; }

		public SolutionItems ItemsToSave { get; set; } = new SolutionItems();
	}

	/// <summary>
	/// The devices of a solution; MinX, MinY (MaxX, MaxY) bound their positions, so a drop at a
	/// point puts the group's top-left there.
	/// </summary>
	public class SolutionItems
	{
		public List<SDevice> BusDevices { get; set; } = new List<SDevice>();

		public List<SDevice> PowerDevices { get; set; } = new List<SDevice>();

		public double MinX => AllDevices.Select(d => d.X).DefaultIfEmpty().Min();

		public double MinY => AllDevices.Select(d => d.Y).DefaultIfEmpty().Min();

		public double MaxX => AllDevices.Select(d => d.X).DefaultIfEmpty().Max();

		public double MaxY => AllDevices.Select(d => d.Y).DefaultIfEmpty().Max();

		private IEnumerable<SDevice> AllDevices => BusDevices.Concat(PowerDevices);
	}

	/// <summary>
	/// A saved device: product, name, plan position, preset and parameter values, its functions
	/// and the links it belongs to.
	/// </summary>
	public class SDevice
	{
		public string Name { get; set; }

		public string ProductId { get; set; }

		public double X { get; set; }

		public double Y { get; set; }

		public string PresetId { get; set; }

		public List<SParameter> Parameters { get; set; } = new List<SParameter>();

		public List<SFunction> BusFunctions { get; set; } = new List<SFunction>();

		public List<SFunction> PowerFunctions { get; set; } = new List<SFunction>();

		public List<SLink> Links { get; set; } = new List<SLink>();
	}

	/// <summary>
	/// A saved function: FunctionId is what link members name; ChannelId, its preset and channel
	/// parameter values are applied to the new device's function on the same channel.
	/// </summary>
	public class SFunction
	{
		public int Id { get; set; }

		public int FunctionId { get; set; }

		public string ChannelId { get; set; }

		public string ChannelPresetValue { get; set; }

		public List<SParameter> ChannelParameters { get; set; } = new List<SParameter>();

		/// <summary>
		/// A load's parameter values, applied to its channel.
		/// </summary>
		public List<SParameter> Parameters { get; set; } = new List<SParameter>();
	}

	public class SParameter
	{
		public string Id { get; set; }

		public string Value { get; set; }
	}

	/// <summary>
	/// A saved link: its type, node position and members (function id and "Bus" or "Power").
	/// </summary>
	public class SLink
	{
		public int Id { get; set; }

		public LinkType Type { get; set; }

		public double X { get; set; }

		public double Y { get; set; }

		public List<SLinkMember> Members { get; set; } = new List<SLinkMember>();
	}

	public class SLinkMember
	{
		public int LinkFunctionId { get; set; }

		public string FunctionType { get; set; }
	}
}
