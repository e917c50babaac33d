using System;

namespace JaldeMex.Omega.UI.Dali
{
    /// <summary>
    /// A DALI gateway operation failed (bus or communication error, unsupported model, missing
    /// address). The views show its message to the installer.
    /// </summary>
    public class DaliException : Exception
    {
        public DaliException(string message) : base(message)
        {
        }

        public DaliException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
