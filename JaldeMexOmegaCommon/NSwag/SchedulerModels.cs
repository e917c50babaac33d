/*
 * Data shape of a controller scheduler exchanged as JSON, where Newtonsoft.Json maps each property
 * to the snake_case key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace NSwag
{
    /// <summary>
    /// A scheduler acting on one group address ("main/middle/sub") over a span of the year.
    /// </summary>
    public class Scheduler
    {
        /// <summary>
        /// Nullable, so a missing or null id reads back as null rather than zero.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Day and month are kept as separate integers, and nothing here checks their ranges.
        /// </summary>
        [JsonProperty("start_day")]
        public int Start_day { get; set; }

        [JsonProperty("start_month")]
        public int Start_month { get; set; }

        [JsonProperty("end_day")]
        public int End_day { get; set; }

        [JsonProperty("end_month")]
        public int End_month { get; set; }

        [JsonProperty("sortorder")]
        public int? Sortorder { get; set; }
    }
}
