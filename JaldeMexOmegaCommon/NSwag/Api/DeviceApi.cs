/*
 * Wraps the controller's device endpoints over a shared Client. Each method maps to one HTTP verb
 * and one path under BaseUrl and sends its body as JSON, except the firmware upload, which sends a
 * multipart form. An answer outside 2xx surfaces as an ApiException when the task is awaited. A
 * firmware update takes two calls in order: upload the file, then start the upgrade.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace NSwag.Api
{
    /// <summary>
    /// The controller itself: API access, admin password, identity, firmware, clock, name,
    /// general settings and reboot.
    /// </summary>
    public class DeviceApi
    {
        private readonly Client _client;

        public DeviceApi(Client client)
        {
            _client = client;
        }

        public Task<DeviceConfigAPI> DeviceConfigApiGetAsync()
        {
            return _client.SendAsync<DeviceConfigAPI>(HttpMethod.Get, "/device/config/api", null);
        }

        public Task DeviceConfigApiSetAsync(DeviceConfigAPI body)
        {
            // The type argument only picks how the answer is parsed; this method returns a plain
            // Task, so the parsed answer is dropped.
            return _client.SendAsync<DeviceConfigAPI>(HttpMethod.Put, "/device/config/api", body);
        }

        /// <summary>
        /// Changes the admin password; the controller refuses it when the old one is wrong.
        /// </summary>
        public Task DeviceUserAdminPatch(string oldPassword, string newPassword)
        {
            var body = new JObject { ["old_password"] = oldPassword, ["new_password"] = newPassword };
            // CreateJsonContent writes a JObject body as it is, so the two keys reach the
            // controller with exactly these names.
            return _client.SendAsync<JToken>(HttpMethod.Patch, "/device/user/admin", body);
        }

        public Task<DeviceInfo> DeviceInfoAsync()
        {
            return _client.SendAsync<DeviceInfo>(HttpMethod.Get, "/device/info", null);
        }

        /// <summary>
        /// Uploads the firmware image at the given path; <see cref="DeviceFirmwareUpgrade"/>
        /// then installs it.
        /// </summary>
        public async Task DeviceFirmwarePutAsync(string path)
        {
            // The whole file is read into memory before sending; the form part is named "file" and
            // carries the file's own name.
            var content = new MultipartFormDataContent
            {
                { new ByteArrayContent(await File.ReadAllBytesAsync(path).ConfigureAwait(false)), "file", Path.GetFileName(path) }
            };
            await _client.SendAsync(HttpMethod.Put, "/device/firmware", content).ConfigureAwait(false);
        }

        public Task DeviceFirmwareUpgrade()
        {
            // A null content sends a POST with no body; the untyped SendAsync returns the answer
            // text, which is dropped here.
            return _client.SendAsync(HttpMethod.Post, "/device/firmware/upgrade", null);
        }

        public Task DeviceDatetimeSetAsync(DeviceDateTime body)
        {
            return _client.SendAsync<DeviceDateTime>(HttpMethod.Put, "/device/datetime", body);
        }

        public Task DeviceHostnameAsync(string hostname)
        {
            return _client.SendAsync<JToken>(HttpMethod.Put, "/device/hostname", new JObject { ["hostname"] = hostname });
        }

        public Task DeviceConfigGeneralSetAsync(DeviceConfigGeneral body)
        {
            return _client.SendAsync<DeviceConfigGeneral>(HttpMethod.Put, "/device/config/general", body);
        }

        public Task DeviceRebootAsync()
        {
            return _client.SendAsync(HttpMethod.Post, "/device/reboot", null);
        }
    }
}
