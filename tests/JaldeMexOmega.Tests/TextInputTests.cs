/*
 * Checks that TextInput reports out-of-range content through its indexer keyed by property name:
 * numeric formats compare the value with Min and Max, and STRING compares the text length.
 */
using JaldeMex.Omega.Common.Controls;
using Welsaria.Omega.Core.Library.ParameterTypes;
using Xunit;

namespace JaldeMexOmega.Tests
{
	public class TextInputTests
	{
		[Fact]
		public void NumberOutsideRangeIsReported()
		{
			var input = new TextInput("Delay", "", false) { Min = 0, Max = 10, Format = DataFormat.TwoBytesUnsigned, Content = "11" };
			Assert.Equal("The value must be between 0 and 10.", input["Content"]);
			input.Content = "10";
			// A value equal to Max is inside the range, so the indexer returns null.
			Assert.Null(input["Content"]);
		}

		[Fact]
		public void StringLengthOutsideRangeIsReported()
		{
			var input = new TextInput("Name", "", false) { Min = 1, Max = 3, Format = DataFormat.STRING, Content = "abcd" };
			Assert.Equal("The text must be between 1 and 3 characters long.", input["Content"]);
		}
	}
}
