/*
 * Declares the Payment record that Check copies and a table of string codes grouped by goods
 * category.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WinPos.Model
{ 
    public class Payment
    {
        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public WinPos.Model.Enum.PaymentType Type { get; set; }

        /// <summary>
        /// Deserialization fails when "sum" is missing or null.
        /// </summary>
        [JsonProperty("sum", Required = Required.Always)]
        public decimal Sum { get; set; }
    }

    /// <summary>
    /// The arrays are readonly only as references; their elements can still be overwritten.
    /// </summary>
    public static class GoodCodeType
    {
        public static readonly string[] Fur = new[] { "1", "02", "furs" };
        public static readonly string[] Tabacco = new[] { "2", "05", "tobacco" };
        public static readonly string[] Shoes = new[] { "3", "1520", "5408", "shoes" };
        public static readonly string[] Medicines = new[] { "medicines" };
    }
}
