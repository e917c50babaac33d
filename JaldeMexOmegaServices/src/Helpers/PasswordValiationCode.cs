/*
 * Result of a password check: either Ok or the first failed rule.
 */
namespace JaldeMex.Omega.Services.Helpers
{
	public enum PasswordValiationCode
	{
		Ok,
		InvalidLength,
		MissingDigit,
		MissingLowerCaseLetter,
		MissingUpperCaseLetter
	}
}
