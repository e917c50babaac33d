/*
 * Reads the touch application's layout with GET and replaces it with PUT, both at
 * "/apps/touch/config" through the shared Client, which throws ApiException on any answer outside
 * 2xx.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    /// <summary>
    /// The touch application's layout. Reading it before one was saved answers 404.
    /// </summary>
    public class TouchApi
    {
        private readonly Client _client;

        public TouchApi(Client client)
        {
            _client = client;
        }

        public Task<TouchAppConfig> AppsTouchConfigGetAsync()
        {
            return _client.SendAsync<TouchAppConfig>(HttpMethod.Get, "/apps/touch/config", null);
        }

        public Task AppsTouchConfigPutAsync(TouchAppConfig body)
        {
            // Any answer body is still parsed as a TouchAppConfig, but the returned Task drops it.
            return _client.SendAsync<TouchAppConfig>(HttpMethod.Put, "/apps/touch/config", body);
        }
    }
}
