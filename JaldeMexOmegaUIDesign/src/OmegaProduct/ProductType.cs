namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
	/// <summary>
	/// What a ProductViewModel stands for: a bus device, a load (power device) or a DIN-rail product.
	/// </summary>
	public enum ProductType
	{
		DeviceProduct,
		LoadProduct,
		DIN
	}
}
