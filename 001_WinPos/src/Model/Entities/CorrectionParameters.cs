/*
 * Carries the header of a correction check: the cashier, the correction, payment and tax codes,
 * the document the correction rests on, the total and one amount per VAT rate.
 */
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    public class CorrectionParameters
    {
        [JsonProperty("CashierName")]
        public string CashierName { get; set; }

        [JsonProperty("CashierVATIN")]
        public string CashierVATIN { get; set; }

        /// <summary>
        /// CorrectionType, PaymentType and TaxVariant are plain ints, so any number in the JSON is
        /// accepted here and has to be checked where it is used.
        /// </summary>
        [JsonProperty("CorrectionType")]
        public int CorrectionType { get; set; }

        [JsonProperty("PaymentType")]
        public int PaymentType { get; set; }

        [JsonProperty("TaxVariant")]
        public int TaxVariant { get; set; }

        [JsonProperty("CorrectionBaseName")]
        public string CorrectionBaseName { get; set; }

        /// <summary>
        /// The base date stays a string, so its format is passed on unparsed and is not validated
        /// in this class.
        /// </summary>
        [JsonProperty("CorrectionBaseDate")]
        public string CorrectionBaseDate { get; set; }

        [JsonProperty("CorrectionBaseNumber")]
        public string CorrectionBaseNumber { get; set; }

        /// <summary>
        /// All sums are non-nullable decimals, so a key missing from the JSON leaves 0 rather than
        /// null, and a zero rate amount looks the same as an absent one.
        /// </summary>
        [JsonProperty("Sum")]
        public decimal Sum { get; set; }

        [JsonProperty("SumTAX10")]
        public decimal SumTAX10 { get; set; }

        [JsonProperty("SumTAX20")]
        public decimal SumTAX20 { get; set; }

        [JsonProperty("SumTAX0")]
        public decimal SumTAX0 { get; set; }

        [JsonProperty("SumTAXNone")]
        public decimal SumTAXNone { get; set; }

        [JsonProperty("SumTAX110")]
        public decimal SumTAX110 { get; set; }

        [JsonProperty("SumTAX120")]
        public decimal SumTAX120 { get; set; }

        [JsonProperty("SumTAX22")]
        public decimal SumTAX22 { get; set; }

        [JsonProperty("SumTAX122")]
        public decimal SumTAX122 { get; set; }
    }
}
