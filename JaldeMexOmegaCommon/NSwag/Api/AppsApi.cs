using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    /// <summary>
    /// The applications installed on the controller, each kept by its name.
    /// </summary>
    public class AppsApi
    {
        private readonly Client _client;

        public AppsApi(Client client)
        {
            _client = client;
        }

        public Task<ICollection<App>> AppsGetAsync()
        {
            return _client.SendAsync<ICollection<App>>(HttpMethod.Get, "/apps", null);
        }

        /// <summary>
        /// Saves the given applications' settings (such as Hidden).
        /// </summary>
        public Task AppsPostAsync(IEnumerable<App> body)
        {
            return _client.SendAsync<ICollection<App>>(HttpMethod.Post, "/apps", body);
        }
    }
}
