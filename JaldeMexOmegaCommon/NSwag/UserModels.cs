using Newtonsoft.Json;

namespace NSwag
{
    /// <summary>
    /// A user account on the controller, keyed by its login.
    /// </summary>
    public class User
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("access_vis")]
        public UserAccessType Access_vis { get; set; }

        [JsonProperty("access_schedulers")]
        public UserAccessType Access_schedulers { get; set; }

        [JsonProperty("access_trends")]
        public UserAccessType Access_trends { get; set; }
    }

    /// <summary>
    /// Access level, sent as its number.
    /// </summary>
    public enum UserAccessType
    {
        _2 = 2
    }
}
