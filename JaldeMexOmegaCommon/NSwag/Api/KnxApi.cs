using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    /// <summary>
    /// The controller's KNX connection and its group address objects, kept at
    /// "/knx/grps/{address}" with the address escaped ("1/2/3" is "1%2F2%2F3").
    /// </summary>
    public class KnxApi
    {
        private readonly Client _client;

        public KnxApi(Client client)
        {
            _client = client;
        }

        public Task KnxConnectionSetAsync(KnxConnectionSettings body)
        {
            return _client.SendAsync<KnxConnectionSettings>(HttpMethod.Put, "/knx/connection", body);
        }

        public Task<ICollection<KnxGrpObj>> KnxGrpsListAsync()
        {
            return _client.SendAsync<ICollection<KnxGrpObj>>(HttpMethod.Get, "/knx/grps", null);
        }

        public Task KnxGrpDelAsync(string address)
        {
            return _client.SendAsync(HttpMethod.Delete, "/knx/grps/" + Uri.EscapeDataString(address), null);
        }

        /// <summary>
        /// Creates or replaces each object by its address; returns the objects saved.
        /// </summary>
        public Task<ICollection<KnxGrpObj>> KnxGrpsSaveAsync(IEnumerable<KnxGrpObj> body)
        {
            return _client.SendAsync<ICollection<KnxGrpObj>>(HttpMethod.Put, "/knx/grps", body);
        }

        public Task KnxGrpPutAsync(KnxGrpObj body, string address)
        {
            return _client.SendAsync<KnxGrpObj>(HttpMethod.Put, "/knx/grps/" + Uri.EscapeDataString(address), body);
        }

        /// <summary>
        /// Creates one object; an address already present answers 409.
        /// </summary>
        public Task<KnxGrpObj> KnxGrpPostAsync(KnxGrpObj body)
        {
            return _client.SendAsync<KnxGrpObj>(HttpMethod.Post, "/knx/grps", body);
        }
    }
}
