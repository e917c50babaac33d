using System.Net.Http;
using System.Threading.Tasks;

namespace NSwag.Api
{
    public class UsersApi
    {
        private readonly Client _client;

        public UsersApi(Client client)
        {
            _client = client;
        }

        /// <summary>
        /// Creates a user account; a login already present answers 409.
        /// </summary>
        public Task<User> UserPostAsync(User body)
        {
            return _client.SendAsync<User>(HttpMethod.Post, "/users", body);
        }
    }
}
