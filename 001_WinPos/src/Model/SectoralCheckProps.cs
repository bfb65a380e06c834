using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Отраслевой реквизит чека
    /// </summary>
    public class SectoralCheckProps
    {
        /// <summary>
        /// Наименование федерального органа исполнительной власти
        /// </summary>
        [JsonProperty("federal_id")]
        public string FederalId { get; set; }

        /// <summary>
        /// Дата документа, на основании которого был получен документ
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Номер документа, на основании которого был получен документ
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Содержимое поля «значение»
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
