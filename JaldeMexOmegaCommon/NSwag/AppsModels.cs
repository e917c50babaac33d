/*
 * Holds the JSON shapes for the controller's applications and for the touch application's layout,
 * with each property mapped by a Newtonsoft attribute to its snake_case name. TouchAppConfig nests
 * Floors, which hold Rooms, which hold Widgets. Only those three levels keep unnamed properties,
 * so any other class loses unknown keys on a read-modify-write.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NSwag
{
    /// <summary>
    /// An application installed on the controller; hidden ones get no icon on its start page.
    /// </summary>
    public class App
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A missing "hidden" key reads as false, so the application is shown.
        /// </summary>
        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
    }

    /// <summary>
    /// The touch application's layout: floors holding rooms holding widgets.
    /// </summary>
    public class TouchAppConfig
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("version")]
        public float Version { get; set; }

        [JsonProperty("settings")]
        public Settings Settings { get; set; }

        [JsonProperty("themes")]
        public ICollection<Themes> Themes { get; set; }

        [JsonProperty("floors")]
        public ICollection<Floors> Floors { get; set; }
    }

    public class Settings
    {
        /// <summary>
        /// Only these three keys are kept; this class has no extension data, so any other key under
        /// "settings" is dropped on read.
        /// </summary>
        [JsonProperty("theme")]
        public int Theme { get; set; }

        /// <summary>
        /// The C# names keep the JSON's underscores, but the attribute does the mapping, so
        /// renaming the property would not change the JSON.
        /// </summary>
        [JsonProperty("main_screen")]
        public bool Main_screen { get; set; }

        [JsonProperty("dropdown_rooms_menu")]
        public bool Dropdown_rooms_menu { get; set; }
    }

    public class Themes
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }

    /// <summary>
    /// Properties the schema does not name (such as "ecid") are kept in AdditionalProperties and
    /// written back as they came, as for <see cref="Rooms"/> and <see cref="Widgets"/>.
    /// </summary>
    public class Floors
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("rooms")]
        public ICollection<Rooms> Rooms { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            // The dictionary is created on first read, so Newtonsoft and callers get a dictionary
            // and never null; setting null makes the next read create a fresh empty one.
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class Rooms
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Each room carries its own floor number beside its nesting under a floor; nothing here
        /// keeps the two in agreement.
        /// </summary>
        [JsonProperty("floor")]
        public int Floor { get; set; }

        [JsonProperty("widgets")]
        public ICollection<Widgets> Widgets { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    public class Widgets
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("systems")]
        public ICollection<string> Systems { get; set; }

        /// <summary>
        /// Role (such as "scene") to group address ("main/middle/sub").
        /// </summary>
        [JsonProperty("objects")]
        public IDictionary<string, string> Objects { get; set; }

        /// <summary>
        /// These values are free-form: nested objects and arrays come back as Newtonsoft tokens,
        /// and plain values as primitives, depending on their JSON type.
        /// </summary>
        [JsonProperty("settings")]
        public IDictionary<string, object> Settings { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}
