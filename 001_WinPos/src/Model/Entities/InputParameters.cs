/*
 * Holds cashier and sale-place settings read from JSON, plus two switches that take a set value
 * when their key is missing.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace WinPos.Model.Entities
{
    public class InputParameters
    {
        [JsonProperty("CashierName")]
        public string CashierName { get; set; }

        [JsonProperty("CashierVATIN")]
        public string CashierVATIN { get; set; }

        [JsonProperty("SaleAddress")]
        public string SaleAddress { get; set; }

        [JsonProperty("SaleLocation")]
        public string SaleLocation { get; set; }

        /// <summary>
        /// With DefaultValueHandling.Populate, Newtonsoft.Json assigns the DefaultValue when the
        /// key is absent. Deserialising {} gives PrintRequired = true, where a bool without this
        /// would be false.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("PrintRequired", DefaultValueHandling = DefaultValueHandling.Populate)]
        public Boolean PrintRequired { get; set; }

        [DefaultValue(false)]
        [JsonProperty("TimeSynchronization", DefaultValueHandling = DefaultValueHandling.Populate)]
        public Boolean TimeSynchronization { get; set; }
    }
}
