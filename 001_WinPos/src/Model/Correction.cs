/*
 * Carries the correction data attached to a Check: the document, date and type read from JSON,
 * plus Sum and the per-rate amounts that Check.CreateCorrectionObject fills. The rate totals have
 * no JsonProperty names, and null marks a rate with no amount.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    public class Correction
    {
        [JsonProperty("description")]
        public string CorrectionDescription { get; set; }

        [JsonProperty("document")]
        public string CorrectionDocument { get; set; }

        /// <summary>
        /// A write-only private property: a "number" key in the input is stored into
        /// CorrectionDocument. It has no getter, so output carries "document" only. If both keys
        /// appear, the one read later wins.
        /// </summary>
        [JsonProperty("number")]
        string CorrectionDocument1CFormat
        {
            set { CorrectionDocument = value; }
        }

        [JsonProperty("date")]
        public DateTime CorrectionDate { get; set; }

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public CorrectionType CorrectionType { get; set; }

        public decimal? Sum { get; set; }

        public decimal? SumTAX10 { get; set; }

        public decimal? SumTAX20 { get; set; }

        public decimal? SumTAX0 { get; set; }

        /// <summary>
        /// Holds the summed position Totals for the rate "no", not a tax amount.
        /// </summary>
        public decimal? SumTAXNone { get; set; }

        public decimal? SumTAX110 { get; set; }

        public decimal? SumTAX120 { get; set; }

        public decimal? SumTAX5 { get; set; }

        public decimal? SumTAX7 { get; set; }

        public decimal? SumTAX105 { get; set; }

        public decimal? SumTAX107 { get; set; }

        public decimal? SumTAX22 { get; set; }

        public decimal? SumTAX122 { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
