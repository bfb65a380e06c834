using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Кассир (теги 1021, 1203)
    /// </summary>
    public class Cashier
    {
        /// <summary>
        /// ФИО кассира
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// ИНН кассира
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }
    }
}
