namespace JaldeMex.Omega.Services.Controllers
{
	/// <summary>
	/// Enumeration of different types of controllers we can have
	/// </summary>
	public enum EnumControllerType
	{
		/// <summary>
		/// None is 0, so it is the default for an unset field.
		/// </summary>
		None,
		Homelynk,
		Spacelynk,
		Fellerlynk
	}
}
