namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// Size a product picture is shown at.
	/// </summary>
	public enum ImageSize
	{
		thumbnail,
		Small,
		Medium,
		Large,
		Big
	}
}
