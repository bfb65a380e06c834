using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Company details travel to the driver under snake_case keys; an unset SNO is emitted as null
    /// with default serializer settings.
    /// </summary>
    public class Company
    {
        /// <summary>
        /// Адрес проведения расчетов
        /// </summary>
        [JsonProperty("payment_address")]
        public string PaymentAddress { get; set; }
        /// <summary>
        /// Место проведения расчетов
        /// </summary>
        [JsonProperty("place_address")]
        public string PlaceAddress { get; set; }
        /// <summary>
        /// Система налогообложения
        /// </summary>
        [JsonProperty("sno")]
        public int? SNO { get; set; }
        /// <summary>
        /// Электронная почта отправителя чека
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros in the number are preserved.
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }
    }
}
