namespace JaldeMex.Omega.UI.Design.Solution
{
	public class SolutionCatalogProductViewModel : JaldeMex.Omega.Common.Controls.Catalog.CatalogProductViewModel
	{
	}
}
