using System;
using System.Linq;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Configuration
{
	public enum ComputationStep
	{
		GroupAddresses,
		Done
	}

	/// <summary>
	/// Brings the group addresses up to date with the links: one address per link and datapoint
	/// main type its members share, given to each member datapoint of that type. Forced addresses
	/// are kept; others are given again from 0/0/1 up.
	/// </summary>
	public static class LinkComputation
	{
		public static void Compute(Installation installation, IProgress<Tuple<ComputationStep, int>> progress)
		{
			installation.GroupAddresses.RemoveAll(g => !g.IsForced);
			int next = 1;
			var links = installation.GetAllDomains().SelectMany(d => d.Links).Concat(installation.Links).ToList();
			for (int i = 0; i < links.Count; i++)
			{
				var link = links[i];
				var datapoints = link.Members.Where(m => m.Function != null).SelectMany(m => m.Function.GetDatapoints().Select(d => new { m.Function, d })).ToList();
				foreach (var type in datapoints.GroupBy(x => x.d.MainCC.MainType).Where(g => g.Select(x => x.Function).Distinct().Count() > 1))
				{
					var forced = installation.GroupAddresses.FirstOrDefault(g => g.Link == link && type.Any(x => x.Function == g.Function && x.d.Id == g.DatapointId));
					int address = forced?.Address ?? NextFree(installation, ref next);
					foreach (var x in type.Where(x => !installation.GroupAddresses.Any(g => g.Link == link && g.Function == x.Function && g.DatapointId == x.d.Id)))
					{
						installation.GroupAddresses.Add(new GroupAddress { Address = address, DatapointId = x.d.Id, Function = x.Function, Link = link, Name = link.Name });
					}
				}
				progress?.Report(Tuple.Create(ComputationStep.GroupAddresses, (i + 1) * 100 / links.Count));
			}
			installation.Save();
			progress?.Report(Tuple.Create(ComputationStep.Done, 100));
		}

		private static int NextFree(Installation installation, ref int next)
		{
			var used = installation.GroupAddresses.Select(g => g.Address).ToList();
			while (used.Contains(next))
			{
				next++;
			}
			return next++;
		}
	}
}
