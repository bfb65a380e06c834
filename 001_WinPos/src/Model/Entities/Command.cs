using Newtonsoft.Json;
using System.ComponentModel;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// Команда выполнения операции на ККМ
    /// </summary>
    public class Command
    {
        #region Properties

        /// <summary>
        /// Id команды. НЕ ИСПОЛЬЗУЕТСЯ
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// Метод
        /// </summary>
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// ФИО кассира
        /// </summary>
        [JsonProperty("cashier")]
        public string Cashier { get; set; }
        /// <summary>
        /// ИНН кассира
        /// </summary>
        [JsonProperty("cashierVATIN")]
        public string CashierVATIN { get; set; }

        /// <summary>
        /// Печатать ли документ
        /// </summary>
        [JsonProperty("printRequired", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(true)]
        public bool PrintRequired { get; set; }

        /// <summary>
        /// Синхронизировать датувремя ККМ
        /// </summary>
        [JsonProperty("timeSynchronization", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool TimeSynchronization { get; set; }
        /// <summary>
        /// JSON-объект, содержащий в свойствах все данные, необходимые для исполнения
        /// запрашиваемой операции.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        #endregion
    }

    /// <summary>
    /// Parameters for confirming a marking code, identified by the GUID from its earlier check.
    /// </summary>
    public class ConfirmMarkingCodeParams
    {
        [JsonProperty("GUID")]
        public string GUID { get; set; }
        [JsonProperty("ConfirmationType")]
        public int ConfirmationType { get; set; }
    }
}
