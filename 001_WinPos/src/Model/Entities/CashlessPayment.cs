/*
 * Holds one non-cash payment read from JSON. Newtonsoft.Json throws if sum, method or id is
 * missing, while additional_info may be absent and then stays null.
 */
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    public class CashlessPayment
    {
        [JsonProperty("sum", Required = Required.Always)]
        public decimal Sum { get; set; }

        [JsonProperty("method", Required = Required.Always)]
        public int Method { get; set; }

        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("additional_info")]
        public string AdditionalInfo { get; set; }
    }
}
