namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
	/// <summary>
	/// Outcome of LinkHelper.CheckLinkCreation / AddOrUpdateLink.
	/// </summary>
	public enum LinkCreationStatus
	{
		DirectlyLinkable,
		AddMember,
		UserChoiceRequired,
		NotLinkable,
		NotLinkableWithUserInformation,
		NotCompatible,
		Cancelled
	}
}
