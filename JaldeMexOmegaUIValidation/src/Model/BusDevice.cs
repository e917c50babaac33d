using System.Windows.Media;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Validation.Model
{
    /// <summary>
    /// A device as the diagnostic tools list it: one of the project (CoreDevice, with its expected
    /// address, mask version, serial number and bus state) or an unknown one that answered on the
    /// bus. Saved with the tools' results, so the core device is kept by its id only.
    /// </summary>
    public class BusDevice
    {
        private Welsaria.Omega.Core.Model.BusDevice coreDevice;

        public string Name { get; set; }
        public string Address { get; set; }
        public string Label { get; set; }

        [JsonIgnore]
        public ImageSource Icon { get; set; }

        public bool IsUnknown { get; set; }
        public string LastTimestamp { get; set; }
        public string ParentName { get; set; }
        public string ModelLabel { get; set; }

        [JsonIgnore]
        public Welsaria.Omega.Core.Model.BusDevice CoreDevice
        {
            get => coreDevice;
            set
            {
                coreDevice = value;
                if (value != null)
                {
                    CoreDeviceId = value.Id;
                }
            }
        }

        public int CoreDeviceId { get; set; }
        public BusDeviceBusState BusState { get; set; }
        public ushort MaskVersion { get; set; }
        public byte[] SerialNumber { get; set; }
    }
}
