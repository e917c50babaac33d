using Welsaria.Omega.Core.Configuration.Ets.Launcher;

namespace Welsaria.Omega.Core.Configuration.Ets
{
    public static class EtsRuntimeNetworkFactory
    {
        /// <summary>
        /// The runtime network of the running ETS, on the bus interface ETS was started with.
        /// </summary>
        public static IEtsRuntimeNetwork Create()
        {
            var launcher = EtsLauncher.Current;
            if (launcher == null || !launcher.IsRunning)
            {
                throw new BusInterfaceNotAvailableException("ETS is not running, so its bus interface is not available");
            }
            return new EtsRuntimeNetwork(launcher.BusInterface);
        }
    }
}
