using System.Linq;
using JaldeMex.Omega.Services.Resources;

namespace JaldeMex.Omega.Services.Helpers
{
    /// <summary>
    /// Result of a password check: the first rule broken (Ok when none) and its message.
    /// </summary>
    public class PasswordValidation
    {
        public PasswordValiationCode ErrorCode { get; }
        public string ErrorMessage { get; }

        public PasswordValidation(PasswordValiationCode errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// The controller's administrator password rules: 8 to 20 characters, with a digit, a
    /// lower-case and an upper-case letter.
    /// </summary>
    public class PasswordHelper
    {
        public const int MinLength = 8;
        public const int MaxLength = 20;

        public PasswordValidation AdminPasswordCheck(string password)
        {
            if (password == null || password.Length < MinLength || password.Length > MaxLength)
            {
                return new PasswordValidation(PasswordValiationCode.InvalidLength, Resources_Preferences.txtPasswordInvalidLength);
            }
            if (!password.Any(char.IsDigit))
            {
                return new PasswordValidation(PasswordValiationCode.MissingDigit, Resources_Preferences.txtPasswordMissingDigit);
            }
            if (!password.Any(char.IsLower))
            {
                return new PasswordValidation(PasswordValiationCode.MissingLowerCaseLetter, Resources_Preferences.txtPasswordMissingLowerCase);
            }
            if (!password.Any(char.IsUpper))
            {
                return new PasswordValidation(PasswordValiationCode.MissingUpperCaseLetter, Resources_Preferences.txtPasswordMissingUpperCase);
            }
            return new PasswordValidation(PasswordValiationCode.Ok, string.Empty);
        }
    }
}
