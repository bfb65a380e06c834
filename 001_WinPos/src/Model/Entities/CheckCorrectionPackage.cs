/*
 * Groups the blocks of a correction check payload under PascalCase keys: correction parameters,
 * payments and electronic payment info. Unlike the regular check package, it carries no positions.
 */
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    public class CheckCorrectionPackage
    {
        [JsonProperty("Parameters")]
        public CorrectionParameters Parameters { get; set; }

        [JsonProperty("Payments")]
        public Payments Payments { get; set; }

        [JsonProperty("ElectronicPaymentInfo")]
        public ElectronicPaymentInfo ElectronicPaymentInfo { get; set; }
    }
}
