using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace NSwag.Api
{
    /// <summary>
    /// The controller's Modbus RTU line and its Modbus devices, kept at "/modbus/devices/{id}".
    /// </summary>
    public class ModbusApi
    {
        private readonly Client _client;

        public ModbusApi(Client client)
        {
            _client = client;
        }

        public Task ModbusRtuSetAsync(ModbusRtuSettings body)
        {
            return _client.SendAsync<JToken>(HttpMethod.Put, "/modbus/rtu", body);
        }

        public Task<ICollection<ModbusDevice>> ModbusDevicesListAsync()
        {
            return _client.SendAsync<ICollection<ModbusDevice>>(HttpMethod.Get, "/modbus/devices", null);
        }

        /// <summary>
        /// Changes the properties set in the body of the device with the given id.
        /// </summary>
        public Task ModbusDevicePatchAsync(ModbusDevice body, int id)
        {
            return _client.SendAsync<ModbusDevice>(HttpMethod.Patch, "/modbus/devices/" + id, body);
        }

        public Task ModbusDeviceDelAsync(int id)
        {
            return _client.SendAsync(HttpMethod.Delete, "/modbus/devices/" + id, null);
        }

        /// <summary>
        /// Creates a device under the given id; 0 lets the controller choose it.
        /// </summary>
        public Task<ModbusDevice> ModbusDevicePostAsync(ModbusDevice body, int id)
        {
            var json = JObject.FromObject(body, Newtonsoft.Json.JsonSerializer.Create(Client.SerializerSettings));
            if (id != 0)
                json["id"] = id;
            else
                json.Remove("id");
            return _client.SendAsync<ModbusDevice>(HttpMethod.Post, "/modbus/devices", json);
        }
    }
}
