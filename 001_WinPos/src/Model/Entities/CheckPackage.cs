/*
 * Groups the four blocks of a regular check payload under PascalCase keys. Its Positions block
 * wraps the list of FiscalString lines, and any block absent from the JSON is left null.
 */
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    public class CheckPackage
    {
        [JsonProperty("Parameters")]
        public Parameters Parameters { get; set; }

        [JsonProperty("Positions")]
        public Positions Positions { get; set; }

        [JsonProperty("Payments")]
        public Payments Payments { get; set; }

        [JsonProperty("ElectronicPaymentInfo")]
        public ElectronicPaymentInfo ElectronicPaymentInfo { get; set; }
    }
}
