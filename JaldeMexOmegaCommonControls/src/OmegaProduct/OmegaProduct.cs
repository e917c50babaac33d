using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Common.Controls.OmegaProduct
{
    /// <summary>
    /// A product placed in the installation: a bus device or a load (power device).
    /// </summary>
    public class OmegaProduct
    {
        public BusDevice BusDevice { get; }

        public PowerDevice PowerDevice { get; }

        public OmegaProduct(BusDevice busDevice)
        {
            BusDevice = busDevice;
        }

        public OmegaProduct(PowerDevice powerDevice)
        {
            PowerDevice = powerDevice;
        }
    }
}
