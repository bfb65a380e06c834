using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Параметры проверки кода маркировки
    /// </summary>
    /// <remarks>Документация по работе драйвера и таблице итогов (ККМ семейства 10 Ф), страница 25</remarks>
    public class RequestMarkingCodeParams
    {
        /// <summary>
        /// GUID запроса
        /// </summary>
        [JsonProperty("GUID")]
        public string GUID { get; set; }

        /// <summary>
        /// Не передавать код маркировки товара на сервер проверки
        /// </summary>
        [JsonProperty("NotSendToServer")]
        public bool NotSendToServer { get; set; }

        /// <summary>
        /// Синхронный вызов
        /// </summary>
        [JsonProperty("WaitForResult")]
        public bool WaitForResult { get; set; }

        /// <summary>
        /// Код маркировки
        /// </summary>
        [JsonProperty("MarkingCode")]
        public string MarkingCode { get; set; }

        /// <summary>
        /// Планируемый статус товара
        /// </summary>
        [JsonProperty("PlannedStatus")]
        public int PlannedStatus { get; set; }
        /// <summary>
        /// Опциональное поле. Количество товара, маркированного дробным КМ. 
        /// Если код маркировки рассчитан на дробное количество, то операция проверки кода сработает только с передачей данного поля. 
        /// Для общего реквизита «Количество» в поле «value» рекомендуется передавать значение 1
        /// </summary>
        [JsonProperty("Quantity")]
        public double Quantity { get; set; }
        /// <summary>
        /// Опциональное поле. Единица измерения
        /// </summary>
        [JsonProperty("MeasureOfQuantity")]
        public string MeasureOfQuantity { get; set; }
        /// <summary>
        /// Опциональное поле. Дробная часть количества товара, маркированного дробным КМ. 
        /// Передается в случае, если используется код ККТ с версией ФС 1.2. 
        /// Если значение параметра «numerator» больше значения параметра «denominator», то документ формируется с ошибкой.
        /// </summary>
        [JsonProperty("FractionalQuantity")]
        public MarkQuantity FractionalQuantity { get; set; }
    }
}
