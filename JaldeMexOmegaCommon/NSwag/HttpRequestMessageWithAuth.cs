using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace NSwag
{
    /// <summary>
    /// A request carrying the controller's Basic credentials, taken from <see cref="User"/> and
    /// <see cref="Password"/> when the request is created.
    /// </summary>
    public class HttpRequestMessageWithAuth : HttpRequestMessage
    {
        public static string User { get; set; }

        public static string Password { get; set; }

        public HttpRequestMessageWithAuth()
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
            Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }
    }
}
