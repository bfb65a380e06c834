using System.Collections.Generic;
using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// "Позиции чека"
    /// </summary>
    /// <remarks>Массив «fiscalString» должен содержать не более 100 элементов, если мы превысим это число, то драйвер вернет ошибку.</remarks>
    public class Positions
    {
        /// <summary>
        /// Keep to 100 items at most, as the note above the class states; nothing here enforces it.
        /// </summary>
        [JsonProperty("FiscalString")]
        public List<FiscalString> FiscalString { get; set; }
    }
}
