using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NSwag
{
    /// <summary>
    /// REST client for the controller's API. Every call goes to BaseUrl (for example
    /// "https://192.168.0.10/api") plus the path of the resource, with the Basic credentials held
    /// by <see cref="HttpRequestMessageWithAuth"/>. Bodies are JSON; an answer outside 2xx throws
    /// an <see cref="ApiException"/> carrying the status code and the body.
    /// </summary>
    public class Client
    {
        private readonly HttpClient _httpClient;

        public Client(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        internal static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        internal async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            var json = await SendAsync(method, path, body == null ? null : CreateJsonContent(body)).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json))
                return default(T);
            return JsonConvert.DeserializeObject<T>(json, SerializerSettings);
        }

        internal static StringContent CreateJsonContent(object body)
        {
            var json = body is JToken token ? token.ToString(Formatting.None) : JsonConvert.SerializeObject(body, SerializerSettings);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        internal async Task<string> SendAsync(HttpMethod method, string path, HttpContent content)
        {
            using var request = new HttpRequestMessageWithAuth();
            request.Method = method;
            request.RequestUri = new Uri(BaseUrl.TrimEnd('/') + path, UriKind.Absolute);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = content;

            using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            var responseText = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var status = (int)response.StatusCode;
            if (status < 200 || status > 299)
                throw new ApiException($"The HTTP status code of the response was not expected ({status}).", status, responseText);
            return responseText;
        }
    }
}
