/*
 * Reads and writes the controller's LAN settings through the shared Client, as a GET and a PUT on
 * the same "/network/lan" path; the PUT drops whatever answer the controller sends back.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    public class NetworkApi
    {
        private readonly Client _client;

        public NetworkApi(Client client)
        {
            _client = client;
        }

        public Task<NetworkLanSettings> NetworkLanGetAsync()
        {
            return _client.SendAsync<NetworkLanSettings>(HttpMethod.Get, "/network/lan", null);
        }

        /// <summary>
        /// Takes effect when the controller restarts.
        /// </summary>
        public Task NetworkLanSetAsync(NetworkLanSettings body)
        {
            return _client.SendAsync<NetworkLanSettings>(HttpMethod.Put, "/network/lan", body);
        }
    }
}
