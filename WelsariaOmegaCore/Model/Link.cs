using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Kind of link: Functional joins sources to what they command (COMMUNICATION is the name the
	/// commissioning checks use), Scene and Link are a scene's link, Modular a link made by a
	/// modular (multi-channel) product.
	/// </summary>
	public enum LinkType
	{
		Functional,
		COMMUNICATION = Functional,
		Scene,
		Link = Scene,
		Modular
	}

	/// <summary>
	/// Role of a member in its link: a plain connection or a function configured for a scene.
	/// </summary>
	public enum LinkMemberType
	{
		Connection,
		SceneConfiguration
	}

	/// <summary>
	/// Joins the functions of devices of a domain: a command source and what it commands. Its node
	/// is drawn on each floor it spans at the position kept in Maps.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class Link
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public LinkType LinkType { get; set; }
		public Domain Domain { get; set; }
		public Scene Scene { get; set; }
		public List<LinkMember> Members { get; set; } = new List<LinkMember>();

		/// <summary>
		/// Node position per floor id.
		/// </summary>
		public Dictionary<int, MapPosition> Maps { get; set; } = new Dictionary<int, MapPosition>();

		public string MultifloorLinkNodeName { get; set; }

		/// <summary>
		/// Members whose function has the given type; ProgramCommon and Undefined give every member.
		/// </summary>
		public IReadOnlyCollection<LinkMember> GetMembers(FunctionType type)
		{
			return Members.Where(m => m.Function != null && Matches(m.Function, type)).ToList();
		}

		/// <summary>
		/// The functions of the members: Channel gives those commanded (destinations),
		/// ObjectInput the sources, Bus and Power the functions of that kind, others every one.
		/// </summary>
		public IEnumerable<IFunction> GetFunctions(FunctionType type = FunctionType.Undefined)
		{
			return GetMembers(type).Select(m => m.Function).ToList();
		}

		public LinkMember GetMember(IFunction function)
		{
			return Members.FirstOrDefault(m => m.Function == function);
		}

		public void AddConnectionMember(AbstractLinkMember member)
		{
			Design.LinkDesigner.AddConnectionMember(this, member, true);
		}

		public void DeleteMember(LinkMember member)
		{
			Design.LinkDesigner.DeleteMember(this, member);
		}

		/// <summary>
		/// The group addresses of the link; with onlyConfigured those already written to devices.
		/// </summary>
		public IEnumerable<GroupAddress> GetGroupAddresses(bool onlyConfigured)
		{
			var installation = Domain?.GetRoot() as Installation;
			if (installation == null)
			{
				return Enumerable.Empty<GroupAddress>();
			}
			return installation.GroupAddresses.Where(g => g.Link == this && (!onlyConfigured || g.IsConfigured)).ToList();
		}

		public void SetMultifloorLinkNodeName(string name)
		{
			MultifloorLinkNodeName = name;
			(Domain?.GetRoot() as Installation)?.Save();
		}

		/// <summary>
		/// Removes the link from its domain with its group addresses.
		/// </summary>
		public void Delete()
		{
			if (Domain != null)
			{
				Design.LinkDesigner.DeleteLink(Domain, this);
			}
		}

		private static bool Matches(IFunction function, FunctionType type)
		{
			switch (type)
			{
				case FunctionType.Channel:
					return function.Direction != FunctionDirection.Input;
				case FunctionType.ObjectInput:
					return function.Direction != FunctionDirection.Output;
				case FunctionType.Bus:
				case FunctionType.Power:
					return function.FunctionType == type;
				default:
					return true;
			}
		}
	}

	public class MapPosition
	{
		public double X { get; set; }
		public double Y { get; set; }
	}

	/// <summary>
	/// A function taking part in a link.
	/// </summary>
	[JsonObject(IsReference = true)]
	public abstract class AbstractLinkMember
	{
		public IFunction Function { get; set; }
		public bool IsOutbound { get; set; }
		public LinkMemberType MemberType { get; set; }
	}

	public class LinkMember : AbstractLinkMember
	{
	}

	/// <summary>
	/// A bus device's channel in a link.
	/// </summary>
	public class BusLinkMember : LinkMember
	{
		public BusLinkMember()
		{
		}

		public BusLinkMember(BusFunction function)
		{
			Function = function;
		}
	}

	/// <summary>
	/// A load in a link.
	/// </summary>
	public class PowerLinkMember : LinkMember
	{
		public PowerLinkMember()
		{
		}

		public PowerLinkMember(PowerDevice device)
		{
			Function = device;
		}
	}
}
