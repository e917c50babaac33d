using System.Collections.Generic;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusDevices.Model
{
    /// <summary>
    /// The last line scan, saved with the project it was made for.
    /// </summary>
    public class ScanLineDto
    {
        public string ProjectName { get; set; }
        public string LineScanned { get; set; }
        public List<BusDevice> FoundDevices { get; set; }
        public List<BusDevice> MissingDevices { get; set; }
        public List<BusDevice> UnknownDevices { get; set; }
    }
}
