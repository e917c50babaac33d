/*
 * Lists, deletes and creates the controller's schedulers through the shared Client. A new
 * scheduler is posted with no id in the path, and the Scheduler parsed from the answer is
 * returned, or null when the answer body is empty.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    /// <summary>
    /// The controller's schedulers, kept at "/schedulers/{id}".
    /// </summary>
    public class SchedulerApi
    {
        private readonly Client _client;

        public SchedulerApi(Client client)
        {
            _client = client;
        }

        public Task<ICollection<Scheduler>> SchedulerListAsync()
        {
            return _client.SendAsync<ICollection<Scheduler>>(HttpMethod.Get, "/schedulers", null);
        }

        public Task SchedulerDelAsync(int id)
        {
            // The id is appended as plain decimal text, so id 7 gives "/schedulers/7".
            return _client.SendAsync(HttpMethod.Delete, "/schedulers/" + id, null);
        }

        public Task<Scheduler> SchedulerPostAsync(Scheduler body)
        {
            return _client.SendAsync<Scheduler>(HttpMethod.Post, "/schedulers", body);
        }
    }
}
