namespace JaldeMex.Omega.UI.Design.Catalog
{
	public class CatalogView : System.Windows.Controls.UserControl
	{
	}
}
