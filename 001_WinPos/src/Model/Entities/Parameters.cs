using Newtonsoft.Json;
using System;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// Receipt header data: cashier, payment type, customer, agent and attributes.
    /// </summary>
    public class Parameters
    {
        [JsonProperty("CashierName")]
        public string CashierName { get; set; }

        [JsonProperty("CashierVATIN")]
        public string CashierVATIN { get; set; }

        /// <summary>
        /// Наличными	0
        /// Электронными	1
        /// Предварительная оплата (аванс)	2
        /// Последующая оплата (кредит)	        3
        /// Иная форма оплаты	                4
        /// </summary>
        [JsonProperty("PaymentType")]
        public long PaymentType { get; set; }

        /// <summary>
        /// Filled only for correction receipts.
        /// </summary>
        [JsonProperty("CorrectionData")]
        public Correction CorrectionData { get; set; }

        [JsonProperty("TaxVariant")]
        public long TaxVariant { get; set; }

        /// <summary>
        /// ФИО или название покупателя (клиента). Может быть не заполнено.
        /// </summary>
        [JsonProperty("CustomerInfo")]
        public string CustomerInfo { get; set; }

        /// <summary>
        /// (для 3.0) - структура, в которой указывается данные о покупателе
        /// </summary>
        [JsonProperty("CustomerDetail")]
        public CustomerDetail CustomerDetail { get; set; }

        /// <summary>
        /// Customer tax number as text, so leading zeros are kept.
        /// </summary>
        [JsonProperty("CustomerINN")]
        public string CustomerINN { get; set; }

        /// <summary>
        /// 1008 Телефон или электронный адрес покупателя
        /// </summary>
        [JsonProperty("CustomerEmail")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Телефон или электронный адрес покупателя
        /// </summary>
        [JsonProperty("CustomerPhone")]
        public string CustomerPhone { get; set; }

        /// <summary>
        /// Адрес получателя оператора фискальных данных или адрес товаро/услуго/работо - провайдера (если соблюдается условие «Компания является ТУ/ПУ ФНС» или «Оператор ЭДО»). Формат: E-mail.
        /// </summary>
        [JsonProperty("SenderEmail")]
        public string SenderEmail { get; set; }

        /// <summary>
        /// Место расчетов, где осуществляется деятельность по оказанию услуг и/ или продаже товаров
        /// </summary>
        [JsonProperty("PlaceSettle")]
        public string PlaceSettle { get; set; }

        /// <summary>
        /// Адрес места, где осуществляется деятельность по оказанию услуг и/или продаже товаров
        /// </summary>
        [JsonProperty("AddressSettle")]
        public string AddressSettle { get; set; }

        /// <summary>
        /// Признак агента 
        /// </summary>
        [JsonProperty("AgentSign")]
        public int? AgentSign { get; set; }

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
        /// Объект с операционными реквизитами
        /// </summary>
        [JsonProperty("UserAttribute")]
        public AdditionalUserProps UserAttribute { get; set; }

        /// <summary>
        /// Дополнительный реквизит документа
        /// </summary>
        [JsonProperty("AdditionalAttribute")]
        public string AdditionalAttribute { get; set; }

        /// <summary>
        /// Объект с операционными реквизитами
        /// </summary>
        [JsonProperty("OperationalAttribute")]
        public OperationalAttribute OperationalAttribute { get; set; }

        /// <summary>
        /// Объект с отраслевыми реквизитами
        /// </summary>
        [JsonProperty("IndustryAttribute")]
        public IndustryAttribute IndustryAttribute { get; set; }

        /// <summary>
        /// Признак ON-line операции. Если тег отсутствует – чек считается оффлайновой операцией. Принимает значение TRUE
        /// </summary>
        [JsonProperty("OperationOnline")]
        public bool? OperationOnline { get; set; }




        /// <summary>
        /// ENG: The time zone number that corresponds to the time zone specified in the FN.
        /// RUS: Номер часового пояса, соответствующего установленному в ФН.
        /// </summary>
        [JsonProperty("TimeZone")]
        public int? TimeZone { get; set; }



        /// <summary>
        /// Группировать ли позиции при печати
        /// </summary>
        [JsonProperty("GroupingPositionsWhenPrinting")]
        public bool? GroupingPositionsWhenPrinting { get; set; }
    }
}
