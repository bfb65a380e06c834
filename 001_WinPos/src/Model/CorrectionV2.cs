using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using WinPos.Model.Enum;
using WinPos.Utils;

namespace WinPos.Model
{
    /// <summary>
    /// Реквизиты чека коррекции
    /// </summary>
    /// <remarks>Документация по драйверу и таблице итогов (ККМ семейства 10 Ф), по странице 27</remarks>
    public class CorrectionV2
    {
        /// <summary>
        /// Дата документа основания для коррекции
        /// </summary>
        /// <remarks>
        /// На клиенте устанавливается в формат dd.MM.yy
        /// В json передается в формат "dd.MM.yyyy"
        /// </remarks>
        [JsonProperty("base_date"), JsonConverter(typeof(CustomDateTimeConverter), "dd.MM.yyyy")]
        public DateTime CorrectionDate { get; set; }

        /// <summary>
        ///  НомерДокументаОснования
        /// </summary>
        [JsonProperty("base_number")]
        public string CorrectionDocument { get; set; }
        
        /// <summary>
        /// The setter is private and write-only, so Json.NET uses it only when reading: an incoming
        /// "number" is stored in CorrectionDocument, and whichever of "number" and "base_number"
        /// comes later in the JSON wins. With no getter, the property is never written out, so
        /// serialized output carries only "base_number".
        /// </summary>
        [JsonProperty("number")]  //используется  драйвером вызывая метод ToJson, напрямую не используем, но меняем
        private string CorrectionDocument1CFormat { set { CorrectionDocument = value; } }

        /// <summary>
        /// Вид расчёта
        /// </summary>
        /// <remarks> Флаг приход или расход устанавливается через объект Check.ChequeType</remarks>
        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public CorrectionType CorrectionType { get; set; }

        /// <summary>
        /// Сумма всего расчета
        /// </summary>
        public decimal? Sum { get; set; }

        /// <summary>
        /// Сумма расчетов по чеку с НДС по ставке 10%
        /// </summary>
        public decimal? SumTAX10 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку с НДС по ставке 18%
        /// </summary>
        public decimal? SumTAX18 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку с НДС по ставке 20%
        /// </summary>
        public decimal? SumTAX20 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку с НДС по ставке 0%
        /// </summary>
        public decimal? SumTAX0 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку без НДС
        /// </summary>
        public decimal? SumTAXNone { get; set; }

        /// <summary>
        /// Сумма расчетов по чеку с НДС по расч. ставке 10/110
        /// </summary>
        public decimal? SumTAX110 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку с НДС по расч. ставке 18/118
        /// </summary>
        public decimal? SumTAX118 { get; set; }
        /// <summary>
        /// Сумма расчетов по чеку с НДС по расч. ставке 20/120
        /// </summary>
        public decimal? SumTAX120 { get; set; }

        /// <summary>
        /// Сериализация объекта в json
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // The sum properties have no JsonProperty, so they are written under their C# names
            // (for example "SumTAX20"). With default settings, unset nullable sums are emitted as
            // null rather than left out. CorrectionDate goes through the "dd.MM.yyyy" converter,
            // so day 5 of month 3 starts as "05.03.".
            return JsonConvert.SerializeObject(this);
        }
    }
}
