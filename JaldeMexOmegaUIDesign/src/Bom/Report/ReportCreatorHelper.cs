using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Bom.Report
{
	public static class ReportCreatorHelper
	{
		/// <summary>
		/// Names every group address of the installation after the links that use it: address
		/// number → the link names joined by ", " (empty when no link uses it).
		/// </summary>
		public static IDictionary<int, string> GetGroupAddressNames(Installation installation)
		{
			var names = new Dictionary<int, List<string>>();
			foreach (var groupAddress in installation.GetGroupAddresses())
			{
				if (!names.ContainsKey(groupAddress.Address))
				{
					names[groupAddress.Address] = new List<string>();
				}
			}
			// A multi-floor link is found on each floor it joins; it is named once.
			var links = new HashSet<Link>(installation.GetAllDomains().SelectMany(d => d.GetLinks()));
			foreach (var link in links)
			{
				foreach (var groupAddress in link.GetGroupAddresses(false))
				{
					if (!names.TryGetValue(groupAddress.Address, out var linkNames))
					{
						names[groupAddress.Address] = linkNames = new List<string>();
					}
					if (!linkNames.Contains(link.Name))
					{
						linkNames.Add(link.Name);
					}
				}
			}
			return names.ToDictionary(n => n.Key, n => string.Join(", ", n.Value));
		}
	}
}
