using JaldeMex.Omega.Common.Controls.Catalog;

namespace JaldeMex.Omega.UI.Design.Solution
{
	/// <summary>
	/// A solution in the catalogue: a saved group of devices and links dropped on the plan at once.
	/// GhostRectWidth and GhostRectHeight are the size of the group on the plan (its drag ghost).
	/// </summary>
	public class SolutionCatalogProductViewModel : CatalogProductViewModel
	{
		public SolutionCatalogProductViewModel(SavedSolution solution)
		{
			Solution = solution;
			Label = solution?.Name;
			if (solution?.ItemsToSave != null)
			{
				GhostRectWidth = solution.ItemsToSave.MaxX - solution.ItemsToSave.MinX;
				GhostRectHeight = solution.ItemsToSave.MaxY - solution.ItemsToSave.MinY;
			}
		}

		public SavedSolution Solution { get; }

		public double GhostRectWidth { get; set; }

		public double GhostRectHeight { get; set; }
	}
}
