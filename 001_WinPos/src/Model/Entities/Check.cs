using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WinPos.Model.Enum;
using System.ComponentModel;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// Чек на ККМ
    /// </summary>
    public class CheckV1
    {
        /// <summary>
        /// Уникальный идентификатор чека
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public long Id { get; set; }

        /// <summary>
        /// Organisation tax number; sent as text, so leading zeros are kept.
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }

        /// <summary>
        /// Данные пользователя
        /// </summary>
        [JsonProperty("user")]
        public string User { get; set; }
        /// <summary>
        /// Отправитель чека по email
        /// </summary>
        [JsonProperty("sender_email")]
        public string SenderEmail { get; set; }
        /// <summary>
        /// Печатать документ (по умолчанию не печатается)
        /// </summary>

        [JsonProperty("print", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool Print { get; set; }
        /// <summary>
        /// Тип операции
        /// </summary>
        [JsonProperty("intent"), JsonConverter(typeof(StringEnumConverter))]
        public Intent Intent { get; set; }
        /// <summary>
        /// Имя кассира
        /// </summary>
        [JsonProperty("cashier")]
        public string Cashier { get; set; }
        /// <summary>
        /// Информация об агенте, особенности приема платежей и выполнения операций
        /// </summary>
        [JsonProperty("agent_info")]
        public AgentInfo AgentInfo { get; set; }
        /// <summary>
        /// Информация о поставщике
        /// </summary>
        [JsonProperty("supplier_info")]
        public SupplierInfo SupplierInfo { get; set; }

        /// <summary>
        /// Адрес (место расчетов)
        /// </summary>
        [JsonProperty("place_address")]
        public string PlaceAddress { get; set; }
        /// <summary>
        /// Адрес платежного агента или банковского платежного агента
        /// </summary>
        [JsonProperty("payment_address")]
        public string PaymentAddress { get; set; }
        /// <summary>
        /// ИНН кассира
        /// </summary>
        [JsonProperty("cashier_inn")]
        public string CashierINN { get; set; }
        /// <summary>
        /// Оплаты чека (наличные или карта)
        /// </summary>
        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
        /// <summary>
        /// Неденежные средства чека
        /// </summary>
        [JsonProperty("cashless_payments")]
        public List<CashlessPayment> CashlessPayments { get; set; }
        /// <summary>
        /// Флаг печати документа в Интернет
        /// </summary>
        [JsonProperty("internet", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]        
        public bool Internet { get; set; }
        /// <summary>
        /// Таймзона онлайн-кассы (по умолчанию - местное из системных настроек)
        /// </summary>
        [JsonProperty("timezone")]
        public int TimeZone { get; set; }
        /// <summary>
        /// Позиции чека (товары)
        /// </summary>
        [JsonProperty("positions")]
        public List<PositionV1> Positions { get; set; }
        /// <summary>
        /// Строки для печати под чеком
        /// </summary>
        [JsonProperty("print_positions")]
        public List<PrintPosition> PrintPositions { get; set; }
        /// <summary>
        /// Используемая СНО в ККТ
        /// </summary>
        [JsonProperty("sno", Required = Required.Always)]
        public int Sno { get; set; }
        /// <summary>
        /// Данные об исходном документе при осуществлении расчета по чеку коррекции
        /// </summary>
        [JsonProperty("correction")]
        public Correction Correction { get; set; }

        /// <summary>
        /// Серийный то есть регистрационный номер ККТ
        /// </summary>
        [JsonProperty("printer_number")]
        public string PrinterNumber { get; set; }
        /// <summary>
        /// Параметры покупателя (для печати на бланке)
        /// </summary>
        [JsonProperty("client")]
        public ClientV1 Client { get; set; }
        /// <summary>
        /// Дополнительные параметры, печатаемые на бланке внизу
        /// </summary>
        [JsonProperty("additional_user_props")]
        public AdditionalUserProps AdditionalUserProps { get; set; }

        /// <summary>
        /// Дополнительный реквезит чека. Должен был появиться в 1.05
        /// </summary>
        [JsonProperty("additional_check_props")]
        public string AdditionalCheckProps { get; set; }

        /// <summary>
        /// версия таблицы
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Чек на ККМ
    /// </summary>
    public class CheckV2
    {
        /// <summary>
        /// Уникальный идентификатор чека
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public long Id { get; set; }

        /// <summary>
        /// Organisation tax number, as in CheckV1.
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }

        /// <summary>
        /// Печатать документ (по умолчанию не печатается)
        /// </summary>

        [JsonProperty("print", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool Print { get; set; }
        /// <summary>
        /// Тип операции
        /// </summary>
        [JsonProperty("intent"), JsonConverter(typeof(StringEnumConverter))]
        public Intent Intent { get; set; }
        /// <summary>
        /// Информация о кассире
        /// </summary>
        [JsonProperty("cashier")]
        public Cashier Cashier { get; set; }
        /// <summary>
        /// Organisation data that CheckV2 sends as an object.
        /// </summary>
        [JsonProperty("company")]
        public Company Company { get; set; }
        /// <summary>
        /// Информация об агенте, особенности приема платежей и выполнения операций
        /// </summary>
        [JsonProperty("agent_info")]
        public AgentInfo AgentInfo { get; set; }
        /// <summary>
        /// Информация о поставщике
        /// </summary>
        [JsonProperty("supplier_info")]
        public SupplierInfo SupplierInfo { get; set; }

        /// <summary>
        /// Оплаты чека (наличные или карта)
        /// </summary>
        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
        /// <summary>
        /// Неденежные средства чека
        /// </summary>
        [JsonProperty("cashless_payments")]
        public List<CashlessPayment> CashlessPayments { get; set; }
        /// <summary>
        /// Флаг печати документа в Интернет
        /// </summary>
        [JsonProperty("internet", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]        
        public bool Internet { get; set; }
        /// <summary>
        /// Таймзона онлайн-кассы (по умолчанию - местное из системных настроек)
        /// </summary>
        [JsonProperty("timezone")]
        public int TimeZone { get; set; }
        /// <summary>
        /// Позиции чека (товары)
        /// </summary>
        [JsonProperty("positions")]
        public List<PositionV2> Positions { get; set; }
        /// <summary>
        /// Строки для печати под чеком
        /// </summary>
        [JsonProperty("print_positions")]
        public List<PrintPosition> PrintPositions { get; set; }
        /// <summary>
        /// Данные об исходном документе при осуществлении расчета по чеку коррекции
        /// </summary>
        [JsonProperty("correction_info")]
        public CorrectionV2 Correction { get; set; }

        /// <summary>
        /// Серийный то есть регистрационный номер ККТ
        /// </summary>
        [JsonProperty("printer_number")]
        public string PrinterNumber { get; set; }
        /// <summary>
        /// Параметры покупателя (для печати на бланке)
        /// </summary>
        [JsonProperty("client")]
        public ClientV2 Client { get; set; }
        /// <summary>
        /// Дополнительные параметры, печатаемые на бланке внизу
        /// </summary>
        [JsonProperty("additional_user_props")]
        public AdditionalUserProps AdditionalUserProps { get; set; }

        /// <summary>
        /// Дополнительный реквезит чека. Должен был появиться в 1.05
        /// </summary>
        [JsonProperty("additional_check_props")]
        public string AdditionalCheckProps { get; set; }

        /// <summary>
        /// Операционный реквизит
        /// </summary>
        [JsonProperty("operating_check_props")]
        public OperatingCheckProps OperatingCheckProps { get; set; }

        /// <summary>
        /// Отраслевой реквизит
        /// </summary>
        [JsonProperty("sectoral_check_props")]
        public List<SectoralCheckProps> SectoralCheckProps { get; set; }

        /// <summary>
        /// версия таблицы
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
