/*
 * Describes one print line with a type, text and an optional barcode. All four are free strings,
 * so no line or barcode kind is checked here.
 */
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    public class PrintPosition1C
    {
        [JsonProperty("LineType")]
        public string LineType { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("BarcodeType")]
        public string BarcodeType { get; set; }

        [JsonProperty("Barcode")]
        public string Barcode { get; set; }
    }
}
