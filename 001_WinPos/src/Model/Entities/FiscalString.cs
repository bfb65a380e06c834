using Newtonsoft.Json;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// "ФискальнаяСтрока"
    /// </summary>
    public class FiscalString
    {
        /// <summary>
        /// One receipt line as received.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Quantity and prices are double while DiscountSum is decimal, so rounding differs between
        /// them.
        /// </summary>
        [JsonProperty("Quantity")]
        public double Quantity { get; set; }

        [JsonProperty("PriceWithDiscount")]
        public double PriceWithDiscount { get; set; }

        [JsonProperty("SumWithDiscount")]
        public double SumWithDiscount { get; set; }

        /// <summary>
        /// Decimal, unlike the other amounts on the line.
        /// </summary>
        [JsonProperty("DiscountSum")]
        public decimal DiscountSum { get; set; }

        /// <summary>
        /// Department number for the line.
        /// </summary>
        [JsonProperty("Department")]
        public int Department { get; set; }

        /// <summary>
        /// Ставка НДС, значения:
        /// <para/>0 – НДС 0%
        /// <para/>10 – НДС 10%
        /// <para/>20 – НДС 20%
        /// <para/>110 – НДС 10/110
        /// <para/>120 – НДС 20/120
        /// <para/>18 – НДС 18%, ККТ 2.X только
        /// <para/>118 – НДС 18/118%, ККТ 2.X только
        /// <para/>-1 – Без НДС
        /// </summary>
        [JsonProperty("Tax")]
        public string Tax { get; set; }

        /// <summary>
        /// The C# name differs from the JSON key "VATAmount".
        /// </summary>
        [JsonProperty("VATAmount")]
        public double TaxSum { get; set; }

        /// <summary>
        /// Признак способа расчета. Возможные значения:
        /// <para/>1 – предоплата 100%
        /// <para/>2 – предоплата (аванс)
        /// <para/>3 – полный расчет
        /// <para/>4 – частичный расчет и кредит
        /// <para/>5 – кредит
        /// <para/>6 – выплата по кредиту
        /// Для неопределенных способов расчета оставлять значение «0».
        /// </summary>
        [JsonProperty("SignMethodCalculation")]
        public int SignMethodCalculation { get; set; }

        /// <summary>
        /// Признак предмета расчета. Возможные значения:
        /// <para/>1 – товар
        /// <para/>2 – подакцизный товар
        /// <para/>3 – работа
        /// <para/>4 – услуга
        /// <para/>5 – ставка азартной игры
        /// <para/>6 – выигрыш азартной игры
        /// <para/>7 – лотерейный билет
        /// <para/>8 – выигрыш лотереи
        /// <para/>9 – предоставление прав на интеллектуальную деятельность
        /// <para/>10 – платёж
        /// <para/>11 – агентское вознаграждение
        /// <para/>12 – составной предмет рассчета
        /// <para/>13 – иной предмет расчета
        /// <para/>14 – имущественное нрава
        /// <para/>15 – внереализационный доход
        /// <para/>16 – страховые взносы
        /// <para/>17 – торговый сбор
        /// <para/>18 – курортный сбор
        /// <para/>19 – залог
        /// <para/>20 – расход
        /// <para/>21 – взносы на ОПС ИП
        /// <para/>22 – взносы на ОПС
        /// <para/>23 – взносы на ОМС ИП
        /// <para/>24 – взносы на ОМС
        /// <para/>25 – взносы на ОСС
        /// <para/>26 – платеж казино
        /// <para/>27 – выдача ДС
        /// <para/>30 – АТНМ
        /// <para/>31 – АТМ
        /// <para/>32 – ТНМ
        /// <para/>33 – ТМ
        /// </summary>
        [JsonProperty("SignCalculationObject")]
        public int SignCalculationObject { get; set; }
        
        /// <summary>
        /// Признак агента 
        /// </summary>
        [JsonProperty("SignSubjectCalculationAgent")]
        public int? SignSubjectCalculationAgent { get; set; }

        /// <summary>
        /// Объект с данными агента 
        /// </summary>
        [JsonProperty("AgentData")]
        public Agent AgentData { get; set; }

        /// <summary>
        /// Объект с данными оператора перевода
        /// </summary>
        [JsonProperty("PurveyorData")]
        public Purveyor PurveyorData { get; set; }

        /// <summary>
        /// Unit of measure as text.
        /// </summary>
        [JsonProperty("MeasurementUnit")]
        public string MeasurementUnit { get; set; }

        /// <summary>
        /// Set only for goods sold in fractions.
        /// </summary>
        [JsonProperty("FractionalQuantity")]
        public FractionalQuantity FractionalQuantity { get; set; }

        /// <summary>
        /// Доп. реквизит предмета расчета
        /// </summary>
        [JsonProperty("GoodCodeData")]
        public GoodCodeData GoodCodeData { get; set; }

        /// <summary>
        /// Код маркировки.Передается в Base64
        /// </summary>
        [JsonProperty("MarkingCode")]
        public string MarkingCode { get; set; }

        /// <summary>
        /// Код страны происхождения. Обязательный
        /// Указывается при обязательности прослеживаемости товаров.Может быть передано пустое значение.Если значение не указано – автоматически печатается пустое значение.Если прокладка табличного документа не предполагает указания значения, нежели стоит отказаться от этого поля.Если код страны указывается – формат данных(текст 2)
        /// </summary>
        [JsonProperty("CountryOfOrigin")]
        public string CountryOfOrigin { get; set; }

        /// <summary>
        /// Номер декларации на товар. Указывается при обязательности прослеживаемости товаров. Может быть передано пустое значение.Если значение не указано – автоматически печатается пустое значение.Если прокладка табличного документа не предполагает указания значения, нежели стоит отказаться от этого поля.Если тег используется в табличном документе – формат данных(текст 32)
        /// </summary>
        [JsonProperty("CustomsDeclaration")]
        public string CustomsDeclaration { get; set; }

        /// <summary>
        /// Extra line attribute as text.
        /// </summary>
        [JsonProperty("AdditionalAttribute")]
        public string AdditionalAttribute { get; set; }

        /// <summary>
        /// Decimal excise amount for the line.
        /// </summary>
        [JsonProperty("ExciseAmount")]
        public decimal ExciseAmount { get; set; }

        /// <summary>
        /// Industry attributes for the line; may be null.
        /// </summary>
        [JsonProperty("IndustryAttribute")]
        public IndustryAttribute IndustryAttribute { get; set; }
    }
}
