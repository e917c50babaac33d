using System;

namespace NSwag
{
    /// <summary>
    /// The controller answered with a status code outside 2xx (401 for wrong credentials, 404 for
    /// a missing resource, 409 for a duplicate).
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public string Response { get; }

        public ApiException(string message, int statusCode, string response)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + response)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
