/*
 * Holds one operating receipt attribute as three strings, name, value and timestamp, mapped to
 * JSON keys by Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Операционный реквизит чека (тег 1270: 1271, 1272, 1273)
    /// </summary>
    public class OperatingCheckProps
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("timestamp")]
        public string TimeStamp { get; set; }
    }
}
