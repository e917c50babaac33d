/*
 * Saves the controller configuration as a named blob in the installation and restores it, then
 * wires the restored controller into the core and its subscriptions. It also answers small queries
 * about which bus devices are present. Save writes the controller as JSON text wrapped in a JSON
 * string. Load reads it back the same way, optionally followed by a second string for the
 * simulation controller.
 */
using Newtonsoft.Json;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using System.IO;
using System.Linq;

namespace JaldeMex.Omega.Services.Controllers
{
    public static class ControllerManager
    {
        private const string ControllerBlobName = "controller-blob";
        private static readonly JsonSerializer Serializer = new JsonSerializer();

        /// <summary>
        /// The controller used for the simulation, could be different from the installation configuration.
        /// </summary>
        public static Controller ConfiguredController;

        /// <summary>
        /// Save the controller configuration in installation blob.
        /// </summary>
        public static void Save(Controller controller)
        {
            using (var stream = new MemoryStream())
            using (var writer = new JsonTextWriter(new StreamWriter(stream)))
            {
                // The controller is first turned into JSON text, and that text is then written as
                // a JSON string value, so the blob holds a quoted, escaped JSON document.
                Serializer.Serialize(writer, JsonConvert.SerializeObject(controller));
                // Flush pushes the buffered text into the memory stream before its buffer is read.
                writer.Flush();
                InstallationDesigner.GetInstallation().SaveBlob(ControllerBlobName, stream.GetBuffer());
            }
        }

        /// <summary>
        /// Load the controller configuration from installation blob.
        /// </summary>
        public static Controller Load(Installation installation, bool replaceControllerType)
        {
            Controller serviceControler = null;
            Controller simulationControler = null;
            byte[] blob = installation?.GetBlob(ControllerBlobName);
            if (blob != null)
            {
                using (var textReader = new JsonTextReader(new StreamReader(new MemoryStream(blob))))
                {
                    // The first string value is parsed as the service controller. A following
                    // string, if present, is parsed as the simulation controller; otherwise both
                    // refer to the same object.
                    serviceControler = JsonConvert.DeserializeObject<Controller>(Serializer.Deserialize<string>(textReader));
                    string simulationJson = Serializer.Deserialize<string>(textReader);
                    simulationControler = simulationJson == null ? serviceControler : JsonConvert.DeserializeObject<Controller>(simulationJson);
                    // If no controller was parsed, nothing is registered and null is returned,
                    // just as when the installation or the blob is null.
                    if (serviceControler != null)
                    {
                        serviceControler.AddCoreController(replaceControllerType);
                        ConfiguredController = simulationControler;
                        serviceControler.AddSubscriptions();
                    }
                }

            }

            return serviceControler;
        }

        public static bool AreModbusDevicesPresent(Installation installation)
        {
            return installation!= null && installation.GetBusDevices(BusType.Modbus).Any();
        }

        public static bool AreKnxDevicesPresent(Installation installation)
        {
            return installation != null && installation.GetBusDevices(BusType.Knx).Any();
        }

        public static BusDevice GetControllerDevice()
        {
            var building = InstallationDesigner.GetInstallation().GetBuildings().First();
            return (building == null) ? null : building.GetBusDevices(BusType.Controller).FirstOrDefault();
        }
    }
}
