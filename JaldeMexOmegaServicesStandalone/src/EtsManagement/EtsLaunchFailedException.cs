using System;

namespace JaldeMex.Omega.Services.Standalone.EtsManagement
{
    /// <summary>
    /// Exception thrown when it is impossible to launch ETS
    /// </summary>
    public class EtsLaunchFailedException : Exception
    {
        /// <summary>
        /// Keeps the launch failure as InnerException so the cause stays available.
        /// </summary>
        public EtsLaunchFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
