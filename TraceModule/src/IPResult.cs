using Newtonsoft.Json;

namespace TraceModule
{
    /// <summary>
    /// Answer of the country lookup; message is set only when the service reports an error.
    /// </summary>
    internal class IPResult
    {
        [JsonProperty("country_name")]
        public string country { get; set; }

        public string message { get; set; }
    }
}
