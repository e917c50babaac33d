/*
 * Maps each group address scheme to one shared instance holding its enum value and display name,
 * so instances can be compared by reference. Lookups by enum value or by stored name return those
 * instances, falling back to ThreeLevel whenever nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// How group addresses are given out. Undefined is what older projects hold.
	/// </summary>
	public enum GroupAddressSchemeEnum
	{
		Undefined,
		ThreeLevel,
		Incremental
	}

	public sealed class GroupAddressScheme
	{
		public static readonly GroupAddressScheme ThreeLevel = new GroupAddressScheme(GroupAddressSchemeEnum.ThreeLevel, "Three levels (function / floor / room)");
		public static readonly GroupAddressScheme Incremental = new GroupAddressScheme(GroupAddressSchemeEnum.Incremental, "Incremental");

		/// <summary>
		/// Undefined has no instance, so only the two schemes are offered. The list itself is
		/// returned to callers, who therefore share it.
		/// </summary>
		private static readonly List<GroupAddressScheme> schemes = new List<GroupAddressScheme> { ThreeLevel, Incremental };

		private readonly GroupAddressSchemeEnum scheme;
		private readonly string name;

		private GroupAddressScheme(GroupAddressSchemeEnum scheme, string name)
		{
			this.scheme = scheme;
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}

		public GroupAddressSchemeEnum ToEnum()
		{
			return scheme;
		}

		public static List<GroupAddressScheme> GetGroupAddressSchemes()
		{
			return schemes;
		}

		/// <summary>
		/// Undefined gives ThreeLevel.
		/// </summary>
		public static GroupAddressScheme GetGroupAddressSchemeFromEnum(GroupAddressSchemeEnum schemeEnum)
		{
			return schemes.FirstOrDefault(s => s.scheme == schemeEnum) ?? ThreeLevel;
		}

		/// <summary>
		/// From the scheme's enum name as older files store it ("Incremental").
		/// </summary>
		public static GroupAddressScheme GetGroupAddressSchemeFromEnum(string schemeName)
		{
			// Parsing ignores case, so "incremental" gives Incremental. A null or unknown name
			// gives ThreeLevel, and "Undefined" parses but then falls back to ThreeLevel too.
			return Enum.TryParse(schemeName, true, out GroupAddressSchemeEnum schemeEnum) ? GetGroupAddressSchemeFromEnum(schemeEnum) : ThreeLevel;
		}
	}
}
