using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    /// <summary>
    ///     Provide methods to check webserver API version and make firmware update.
    /// </summary>
    public class ControllerApiUpdater
    {
        private readonly HttpClient _httpClient;
        private readonly string _apiUrl;
        private readonly string _apiUpdateUrl;
        private readonly string _userName;
        private readonly string _userPassword;

        /// <summary>
        ///     Contructor
        /// </summary>
        /// <param name="httpClient">Configured Http Client</param>
        /// <param name="apiUrl">API Url</param>
        /// <param name="apiUpdateUrl">API Update Url</param>
        /// <param name="userName">Controller user name</param>
        /// <param name="userPassword">Controller password</param>
        public ControllerApiUpdater(HttpClient httpClient, string apiUrl, string apiUpdateUrl, string userName, string userPassword)
        {
            // The client is held, not disposed; its owner controls its lifetime.
            _httpClient = httpClient;
            _apiUrl = apiUrl;
            _apiUpdateUrl = apiUpdateUrl;
            _userName = userName;
            _userPassword = userPassword;
        }

        /// <summary>
        ///     Call API end-point for checking the version of webserver is API version is supported
        /// </summary>
        /// <returns>Return API version</returns>
        public async Task<Version> GetApiVersionAsync()
        {
            using HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(_apiUrl + "/swagger.json")
            };

            // Basic credentials are "user:password" in Base64; for example, "a:b" becomes "YTpi".
            string value = _userName + ":" + _userPassword;
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64);
            
            HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            // Non-2xx responses throw HttpRequestException instead of returning a version.
            response.EnsureSuccessStatusCode();

            dynamic json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            // info.version must hold two to four numeric parts such as "1.2.3"; a missing or
            // malformed value throws.
            return Version.Parse((string)json.info.version);
        }

        /// <summary>
        ///     Call API to do an offline update
        /// </summary>
        /// <param name="updateFile">Update image file</param>
        /// <param name="updateFileName">Update file name</param>
        /// <param name="updateSignatureFile">Update signature file</param>
        /// <param name="updateSignatureFileName">Signature file name</param>
        /// <returns>Return a boolean to check if the update has been successs and a message if not </returns>
        public async Task<(bool success, string message)> ApiUpdate(byte[] updateFile, string updateFileName, byte[] updateSignatureFile, string updateSignatureFileName)
        {
            using HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(_apiUpdateUrl)
            };

            // TryAddWithoutValidation adds the header without format parsing; it marks the post as
            // an XMLHttpRequest-style call.
            request.Headers.TryAddWithoutValidation("X-Requested-With", "XMLHttpRequest");
            //add auth headers.
            string value = _userName + ":" + _userPassword;
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64);

            // The part names carry their own quotes because MultipartFormDataContent writes the
            // name into Content-Disposition as given, so the header reads name="file" and
            // name="sig".
            MultipartFormDataContent multiPartDataContent = new MultipartFormDataContent
            {
                { new ByteArrayContent(updateFile), "\"file\"", updateFileName },
                { new ByteArrayContent(updateSignatureFile), "\"sig\"", updateSignatureFileName }
            };

            request.Content = multiPartDataContent;

            HttpResponseMessage response = await _httpClient.SendAsync(request);
            // Non-2xx responses throw before the body is read.
            response.EnsureSuccessStatusCode();

            dynamic json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            // check if an error is present
            if (json.message != null)
            {
                // success must be present and boolean, or the dynamic conversion throws.
                bool isSuccess = json.success;
                string errorMessage = json.message;
                return (isSuccess, errorMessage);
            }

            // No error 
            bool isUpdateSuccess = json.success;
            // A missing message yields null here, even when success is false.
            return (isUpdateSuccess, null);
        }
    }
}
