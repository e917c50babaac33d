using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Creates and removes the links of a domain and decides which functions a link can take.
	/// </summary>
	public static class LinkDesigner
	{
		public static Link CreateLink(Domain domain, string name)
		{
			var link = new Link { Id = DomainDesigner.NextId(domain), Name = name, Domain = domain };
			domain.Links.Add(link);
			Save(domain);
			return link;
		}

		/// <summary>
		/// Removes the link and the group addresses given for it.
		/// </summary>
		public static void DeleteLink(Domain domain, Link link)
		{
			domain.Links.Remove(link);
			(domain.GetRoot() as Installation)?.GroupAddresses.RemoveAll(g => g.Link == link);
			(domain.GetRoot() as Installation)?.Save();
		}

		public static void ModifyLink(Link link)
		{
			Save(link.Domain);
		}

		/// <summary>
		/// Moves the link into another domain (a link spanning floors lives on their building).
		/// </summary>
		public static void MoveLink(Domain domain, Link link)
		{
			link.Domain?.Links.Remove(link);
			link.Domain = domain;
			domain.Links.Add(link);
			Save(domain);
		}

		/// <summary>
		/// Position of the link's node on that floor.
		/// </summary>
		public static void SetMap(Link link, Domain floor, double x, double y)
		{
			link.Maps[floor.Id] = new MapPosition { X = x, Y = y };
			Save(link.Domain);
		}

		/// <summary>
		/// Position of the link's node on its own domain.
		/// </summary>
		public static void SetMap(Link link, double x, double y)
		{
			SetMap(link, link.Domain, x, y);
		}

		/// <summary>
		/// Adds the function of the member to the link, once.
		/// </summary>
		public static void AddConnectionMember(Link link, AbstractLinkMember member, bool isOutbound)
		{
			if (member?.Function == null || link.Members.Any(m => m.Function == member.Function))
			{
				return;
			}
			var linkMember = member as LinkMember ?? new LinkMember { Function = member.Function, MemberType = member.MemberType };
			linkMember.IsOutbound = isOutbound;
			if (link.Scene != null)
			{
				linkMember.MemberType = LinkMemberType.SceneConfiguration;
			}
			link.Members.Add(linkMember);
			Save(link.Domain);
		}

		/// <summary>
		/// Removes the member and the group addresses given for its function in this link.
		/// </summary>
		public static void DeleteMember(Link link, LinkMember member)
		{
			link.Members.Remove(member);
			(link.Domain?.GetRoot() as Installation)?.GroupAddresses.RemoveAll(g => g.Link == link && g.Function == member?.Function);
			Save(link.Domain);
		}

		/// <summary>
		/// A function can join a link when it is not in it yet and can be linked to one of its
		/// members of the other direction (to any member of a link with no such member).
		/// </summary>
		public static bool IsLinkable(IFunction function, Link link)
		{
			if (function == null || link.Members.Any(m => m.Function == function))
			{
				return false;
			}
			var functions = link.Members.Select(m => m.Function).Where(f => f != null).ToList();
			return functions.Count == 0 || functions.Any(f => f.IsLinkable(function));
		}

		public static bool IsLinkable(IFunction source, IFunction destination)
		{
			return source != null && source.IsLinkable(destination);
		}

		/// <summary>
		/// Presets of the function's channel type that work with the presets the link's members
		/// have: the preset lists the member's preset as compatible, or the member's preset lists
		/// it. A preset that names no compatibility works with anything its datapoints link to.
		/// </summary>
		public static IEnumerable<ChannelTypePreset> FindCompatiblePresets(Link link, IFunction function)
		{
			var others = link.Members.Select(m => m.Function).Where(f => f != null && f != function).ToList();
			return Presets(function).Where(p => others.All(o => Compatible(p, o))).ToList();
		}

		public static IEnumerable<ChannelTypePreset> FindCompatiblePresets(IFunction other, IFunction function)
		{
			return Presets(function).Where(p => Compatible(p, other)).ToList();
		}

		/// <summary>
		/// The function's channel type offers presets to choose when linking.
		/// </summary>
		public static bool HasAutoPresets(IFunction function)
		{
			return Presets(function).Any(p => p.IsAuto);
		}

		public static void ForceGroupAddress(GroupAddress groupAddress, bool isForced)
		{
			groupAddress.IsForced = isForced;
			Design.InstallationDesigner.GetInstallation()?.Save();
		}

		private static IEnumerable<ChannelTypePreset> Presets(IFunction function)
		{
			return function?.Channel?.Type.Presets.Where(p => !p.IsScene) ?? Enumerable.Empty<ChannelTypePreset>();
		}

		private static bool Compatible(ChannelTypePreset preset, IFunction other)
		{
			var otherPreset = other.Preset;
			if (otherPreset == null || (preset.Compatible.Count == 0 && otherPreset.Compatible.Count == 0))
			{
				return true;
			}
			return preset.Compatible.Contains(otherPreset.Id) || otherPreset.Compatible.Contains(preset.Id);
		}

		private static void Save(Domain domain)
		{
			(domain?.GetRoot() as Installation)?.Save();
		}
	}
}
