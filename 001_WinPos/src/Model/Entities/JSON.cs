using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// Результат обработки КМ
    /// </summary>
    public class ProcessingKMResult
    {
        /// <summary>
        /// Without JsonProperty these keys serialize under the exact property names.
        /// </summary>
        public string GUID { get; set; }
        public bool Result { get; set; }
        public int ResultCode { get; set; }
        /// <summary>
        /// 0 – проверка КП КМ не выполнена, статус товара ОИСМ не проверен.
        /// 1 – проверка КП КМ выполнена в ФН с отрицательным результатом, статус товара ОИСМ не проверен.
        /// 3 – проверка КП КМ выполнена с положительным результатом, статус товара ОИСМ не проверен.
        /// 5 – проверка КП КМ выполнена с отрицательным результатом, статус товара у ОИСМ некорректен (выдается когда код проверки ФН равен 3).
        /// 7 – проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ некорректен (код проверки ФН не равен 3).
        /// 15 – проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ корректен.
        /// </summary>
        public int StatusInfo { get; set; }
        /// <summary>
        /// 0 – не требуется предъявлять код маркировки.
        /// 1 – требуется предъявить код маркировки.
        /// 2 – предъявить код маркировки повторно.
        /// 4 – не удалось проверить код маркировки, следует передать код маркировки на проверку позднее
        /// </summary>
        public int HandleCode { get; set; }
    }

    /// <summary>
    /// Чек (ответ)
    /// </summary>
    public class CheckResponce
    {
        #region Свойства

        /// <summary>
        /// Id чека
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }
        /// <summary>
        /// ИНН организации, на которого зарегистрирован ККМ
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }
        /// <summary>
        /// Серийный номер ККМ
        /// </summary>
        [JsonProperty("kkt_serial_number")]
        public string SerialNumber { get; set; }
        /// <summary>
        /// Регистрационный номер ККМ
        /// </summary>
        [JsonProperty("kkt_reg_number")]
        public string RegNumber { get; set; }
        /// <summary>
        /// Номер ФН в ККМ
        /// </summary>
        [JsonProperty("fiscal_drive_id")]
        public string DriveId { get; set; }
        /// <summary>
        /// Номер смены
        /// </summary>
        [JsonProperty("fiscal_document_number")]
        public string DocumentNumber { get; set; }
        /// <summary>
        /// Номер чека из ФД
        /// </summary>
        [JsonProperty("fiscal_id")]
        public string FiscalId { get; set; }
        /// <summary>
        /// Время регистрации чека
        /// </summary>
        [JsonProperty("time")]
        public string Time { get; set; }
        /// <summary>
        /// Регистрируемая сумма
        /// </summary>
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
        /// <summary>
        /// Описание последней ошибки
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
        /// <summary>
        /// Имя кассира
        /// </summary>
        [JsonProperty("cashier")]
        public string Casher { get; set; }
        /// <summary>
        /// Имя организации, на которое зарегистрирована ККТ (из ФН)
        /// </summary>
        [JsonProperty("organisation")]
        public string Organisation { get; set; }
        /// <summary>
        /// Адрес организации, на которое зарегистрирована ККТ (из ФН)
        /// </summary>
        [JsonProperty("organisation_address")]
        public string OrganisationAddress { get; set; }
        /// <summary>
        /// JSON таблицы смены в ККТ
        /// </summary>
        [JsonProperty("session")]
        public string Session { get; set; }
        /// <summary>
        /// JSON полей чека
        /// </summary>
        [JsonProperty("session_check")]
        public string SessionCheck { get; set; }
        /// <summary>
        /// Ссылка на проверку чека в ОФД
        /// </summary>
        [JsonProperty("ofd_url")]
        public string OfdUrl { get; set; }

        #endregion

        #region Условия вывода свойств в JSON

        /// <summary>
        /// Each ShouldSerialize method below is found by Newtonsoft by name and leaves out an empty
        /// field instead of writing null or "".
        /// </summary>
        public bool ShouldSerializeErrorDescription()
        {
            return !string.IsNullOrEmpty(ErrorDescription);
        }

        public bool ShouldSerializeOrganisation()
        {
            return !string.IsNullOrEmpty(Organisation);
        }

        public bool ShouldSerializeOrganisationAddress()
        {
            return !string.IsNullOrEmpty(OrganisationAddress);
        }

        public bool ShouldSerializeSession()
        {
            return !string.IsNullOrEmpty(Session);
        }

        public bool ShouldSerializeSessionCheck()
        {
            return !string.IsNullOrEmpty(SessionCheck);
        }

        public bool ShouldSerializeFiscalId()
        {
            return !string.IsNullOrEmpty(FiscalId);
        }

        public bool ShouldSerializeTime()
        {
            return !string.IsNullOrEmpty(Time);
        }

        public bool ShouldSerializeDocumentNumber()
        {
            return !string.IsNullOrEmpty(DocumentNumber);
        }

        public bool ShouldSerializeOfdUrl()
        {
            return !string.IsNullOrEmpty(OfdUrl);
        }

        public bool ShouldSerializeCasher()
        {
            return !string.IsNullOrEmpty(Casher);
        }
        #endregion

        #region Serialize

        /// <summary>
        /// Сериализовать объект в строку JSON.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Uses default settings, so the ShouldSerialize methods decide which optional keys
            // appear.
            return JsonConvert.SerializeObject(this);
        }

        #endregion
    }

    /// <summary>
    /// Ответ ККМ
    /// </summary>
    public class PrinterResponce
    {
        /// <summary>
        /// Серийный номер ККМ
        /// </summary>
        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Описание последней ошибки
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Дата регистрации файла
        /// </summary>
        [JsonProperty("reg_date")]
        public string RegDate { get; set; }

        /// <summary>
        /// Дата окончания действия файла
        /// </summary>
        [JsonProperty("reg_till")]
        public string EndDate { get; set; }

        /// <summary>
        /// Флаги критических ошибок памяти файла
        /// </summary>
        [JsonProperty("fn_state")]
        public int FnMemoryCritical { get; set; }
        /// <summary>
        /// Заводской номер ФН
        /// </summary>
        [JsonProperty("fiscal_id")]
        public string FiscalId { get; set; }
        /// <summary>
        /// Количество неотправленных документов в ФН
        /// </summary>
        [JsonProperty("backlog_documents_count")]
        public int BacklogDocumentsCounter { get; set; }

        /// <summary>
        /// Дата неотправленного в ОФД документа
        /// </summary>
        [JsonProperty("backlog_document_first_date")]
        public string BacklogDocumentFirstDateTime { get; set; }

        /// <summary>
        /// Версия ФФД в ККТ
        /// </summary>
        [JsonProperty("ffd")]
        public string FfdVersion { get; set; }

        /// <summary>
        /// The key is "driver_version" although the property is FirmwareVersion; JSON consumers see
        /// only the key.
        /// </summary>
        [JsonProperty("driver_version")]
        public string FirmwareVersion { get; set; }

        #region Условия сериализации свойств в JSON

        /// <summary>
        /// A zero backlog is left out, so a client has to treat a missing key as 0.
        /// </summary>
        public bool ShouldSerializeBacklogDocumentsCounter()
        {
            return BacklogDocumentsCounter != 0;
        }

        public bool ShouldSerializeBacklogDocumentFirstDateTime()
        {
            return !string.IsNullOrEmpty(BacklogDocumentFirstDateTime);
        }

        /// <summary>
        /// No error text means no "error_description" key in the reply.
        /// </summary>
        public bool ShouldSerializeErrorDescription()
        {
            return !string.IsNullOrEmpty(ErrorDescription);
        }
        #endregion
    }
}
