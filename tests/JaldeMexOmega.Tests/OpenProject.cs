using Xunit;

// Tests share process-wide state (the open installation, the library, the simulated bus file),
// so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Tests that open a project file or load the product library share process-wide state (the
	/// current installation, the library), so they run one at a time.
	/// </summary>
	[CollectionDefinition(Name)]
	public class OpenProject
	{
		public const string Name = "Open project and library";
	}
}
