using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Creates and removes the links of a domain.
	/// </summary>
	public static class LinkDesigner
	{
		public static void DeleteLink(Domain domain, Link link)
		{
			domain.Links.Remove(link);
			(domain.GetRoot() as Installation)?.Save();
		}
	}
}
