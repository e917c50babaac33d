using System;

namespace Welsaria.Omega.Core.Configuration.Ets
{
    /// <summary>ETS holds the device open for editing elsewhere.</summary>
    public class DeviceEditingLockedException : Exception
    {
        public DeviceEditingLockedException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>ETS's catalog has no product with the H2P (hardware-to-program reference) asked for.</summary>
    public class H2PNotFoundException : Exception
    {
        public H2PNotFoundException(string h2p, string message, Exception inner = null) : base(message, inner)
        {
            H2P = h2p;
        }

        public string H2P { get; }
    }

    /// <summary>The ETS project has no such device.</summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>ETS has no valid project open.</summary>
    public class InvalidProjectException : Exception
    {
        public InvalidProjectException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>ETS's bus interface cannot be reached.</summary>
    public class BusInterfaceNotAvailableException : Exception
    {
        public BusInterfaceNotAvailableException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>The download to the device was cancelled in ETS.</summary>
    public class EtsDownloadCanceledException : Exception
    {
        public EtsDownloadCanceledException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>ETS could not download to the device.</summary>
    public class EtsDownloadFailedException : Exception
    {
        public EtsDownloadFailedException(string message, Exception inner = null) : base(message, inner) { }
    }
}
