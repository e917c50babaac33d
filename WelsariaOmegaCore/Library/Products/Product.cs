namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// PLACEHOLDER added with 003's CatalogProductViewModel.LoadModel: the core's own load
	/// product (written in another branch) replaces this file when the branches meet.
	/// </summary>
	public class Product
	{
	}
}
