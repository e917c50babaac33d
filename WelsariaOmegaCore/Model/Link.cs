using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Joins the functions of devices of a domain: a command source (ObjectInput) and what it
	/// commands.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class Link
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public Domain Domain { get; set; }
		public List<LinkMember> Members { get; set; } = new List<LinkMember>();

		/// <summary>
		/// Members whose function has the given type; ProgramCommon and Undefined give every member.
		/// </summary>
		public IReadOnlyCollection<LinkMember> GetMembers(FunctionType type)
		{
			if (type == FunctionType.ProgramCommon || type == FunctionType.Undefined)
			{
				return Members.ToList();
			}
			return Members.Where(m => m.Function != null && m.Function.FunctionType == type).ToList();
		}
	}

	[JsonObject(IsReference = true)]
	public class LinkMember
	{
		public IFunction Function { get; set; }
	}
}
