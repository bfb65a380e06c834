using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Покупатель (клиент). Every public property is a string: the registers read them by reflection.
    /// </summary>
    public class ClientV1
    {
        /// <summary>
        /// Покупатель (тег 1227)
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// ИНН покупателя (тег 1228)
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }
    }
}
