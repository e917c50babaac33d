namespace JaldeMex.Omega.UI.Design.Controls
{
	public static class ProductControl
	{
	}
}
