namespace Welsaria.Omega.Core.Library.ProductCategories
{
	/// <summary>
	/// A category of the catalog ("actuators", "sensors" ...); products list the ids of theirs.
	/// </summary>
	public class ProductCategory
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}
}
