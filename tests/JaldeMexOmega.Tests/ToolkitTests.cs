/*
 * Exercises two toolkit helpers: a natural sort on a named property, and the combo-filter cycle of
 * building choices, narrowing a catalog and resetting it. LengthFilter is a small filter written
 * for this test that groups strings by their length.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	public class ToolkitTests
	{
		private class Named
		{
			public string Name { get; set; }
		}

		[Fact]
		public void NaturalSortReadsNumbersAsNumbers()
		{
			// An ordinal sort would put "Actuator 10" before "actuator 2"; the expected order
			// shows that numbers are compared by value and that case does not split the names.
			var items = new[] { "Actuator 10", "actuator 2", "Actuator 1", "Blind" }.Select(n => new Named { Name = n });
			var sorted = ComparerHelper.NaturalSort(items, "Name").Cast<Named>().Select(n => n.Name);
			Assert.Equal(new[] { "Actuator 1", "actuator 2", "Actuator 10", "Blind" }, sorted);
		}

		private class LengthFilter : CatalogComboFilter<string>
		{
			public override IEnumerable<CatalogComboItem> InitFilterPossibleItems(IEnumerable<string> catalog, Installation installation)
			{
				// The neutral choice comes first; the test expects it to be the selection after
				// InitFilter.
				yield return new CatalogComboItem("All", "All");
				foreach (var length in catalog.Select(s => s.Length).Distinct())
					yield return new CatalogComboItem(length.ToString(), length + " letters");
			}

			public override IEnumerable<string> FilterCatalog(IEnumerable<string> catalog, ObservableCollection<FilterActivated<string>> activatedFiltersList)
			{
				// Choosing "All" passes the catalog through unchanged and records no activated
				// filter.
				if (SelectedItem.Tag == "All")
					return catalog;
				// Each narrowing records itself with the chosen item's label, which the test reads
				// back as "3 letters".
				activatedFiltersList.Add(new FilterActivated<string> { Filter = this, Label = SelectedItem.Label });
				return catalog.Where(s => s.Length.ToString() == SelectedItem.Tag);
			}
		}

		[Fact]
		public void ComboFilterNarrowsUntilReset()
		{
			var catalog = new[] { "dim", "switch", "led", "blind" };
			var filter = new LengthFilter();
			filter.InitFilter(catalog, new Installation());
			Assert.Equal("All", filter.SelectedItem.Tag);

			// Tag "3" matches only "dim" and "led".
			filter.SelectedItem = filter.PossibleItems.First(i => i.Tag == "3");
			var activated = new ObservableCollection<FilterActivated<string>>();
			Assert.Equal(new[] { "dim", "led" }, filter.FilterCatalog(catalog, activated));
			Assert.Equal("3 letters", activated.Single().Label);

			// After the reset the filter passes the whole catalog through again, as it does with
			// "All".
			filter.ResetFilter();
			Assert.Equal(catalog, filter.FilterCatalog(catalog, new ObservableCollection<FilterActivated<string>>()));
		}
	}
}
