using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Orderings that read numbers inside names as numbers ("Actuator 2" before "Actuator 10").
	/// </summary>
	public static class ComparerHelper
	{
		/// <summary>
		/// Sorts the items ascending by the text of their public property
		/// <paramref name="propertyName"/>, comparing runs of digits by value and the rest without
		/// regard to case. Items whose property is missing or null come first. The sort is stable.
		/// </summary>
		public static List<object> NaturalSort(IEnumerable<object> items, string propertyName)
		{
			if (items == null)
			{
				return new List<object>();
			}
			return items.OrderBy(item => GetText(item, propertyName), new NaturalStringComparer()).ToList();
		}

		private static string GetText(object item, string propertyName)
		{
			if (item == null)
			{
				return null;
			}
			if (string.IsNullOrEmpty(propertyName))
			{
				return item.ToString();
			}
			var property = item.GetType().GetProperty(propertyName);
			return property?.GetValue(item)?.ToString();
		}

		private class NaturalStringComparer : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				if (x == null || y == null)
				{
					return x == null ? (y == null ? 0 : -1) : 1;
				}

				int i = 0, j = 0;
				while (i < x.Length && j < y.Length)
				{
					if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
					{
						int startX = i, startY = j;
						while (i < x.Length && char.IsDigit(x[i])) i++;
						while (j < y.Length && char.IsDigit(y[j])) j++;
						// Leading zeros do not change the value; the longer run of significant
						// digits is the bigger number, and equal lengths compare digit by digit.
						var numberX = x.Substring(startX, i - startX).TrimStart('0');
						var numberY = y.Substring(startY, j - startY).TrimStart('0');
						if (numberX.Length != numberY.Length)
						{
							return numberX.Length.CompareTo(numberY.Length);
						}
						var digits = string.CompareOrdinal(numberX, numberY);
						if (digits != 0)
						{
							return digits;
						}
					}
					else
					{
						var chars = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
						if (chars != 0)
						{
							return chars;
						}
						i++;
						j++;
					}
				}
				return (x.Length - i).CompareTo(y.Length - j);
			}
		}
	}
}
