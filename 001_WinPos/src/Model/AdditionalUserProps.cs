using Newtonsoft.Json;

namespace WinPos.Model
{
    /// <summary>
    /// Дополнительный реквизит пользователя (тег 1084: 1085 и 1086)
    /// </summary>
    public class AdditionalUserProps
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
