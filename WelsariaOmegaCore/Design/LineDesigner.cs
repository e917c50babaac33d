using System.Linq;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	public static class LineDesigner
	{
		/// <summary>
		/// The installation's line of that address (area &lt;&lt; 4 | line), made when it has none.
		/// </summary>
		public static Line CreateLine(Installation installation, int lineAddress)
		{
			var line = installation.Children.OfType<Line>().FirstOrDefault(l => l.Address == lineAddress);
			if (line == null)
			{
				line = new Line { Id = DomainDesigner.NextId(installation), Name = AddressToString(lineAddress), Address = lineAddress, Parent = installation };
				installation.Children.Add(line);
				DomainDesigner.ModifyDomain(installation);
			}
			return line;
		}

		/// <summary>
		/// "area.line" of a line address (area &lt;&lt; 4 | line).
		/// </summary>
		public static string AddressToString(int lineAddress)
		{
			return (lineAddress >> 4) + "." + (lineAddress & 0x0F);
		}
	}
}
