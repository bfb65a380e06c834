/*
 * Thin Json.NET wrappers that turn command payload text into Check, RequestMarkingCodeParams or
 * ConfirmMarkingCodeParams objects. Malformed JSON makes Json.NET throw, and the text "null"
 * yields null.
 */
using Newtonsoft.Json;
using WinPos.Model;
using WinPos.Model.Entities;

namespace WinPos.Helpers
{
    public static class StructureConverter
    {
        public static Check GetCheckFromCommand(string data)
        {
            return JsonConvert.DeserializeObject<Check>(data);
        }
        public static RequestMarkingCodeParams GetRequestKMFromCommand(string data)
        {
            return JsonConvert.DeserializeObject<RequestMarkingCodeParams>(data);
        }
        public static ConfirmMarkingCodeParams GetConfirmMarkingCodeParamsFromCommand(string data)
        {
            return JsonConvert.DeserializeObject<ConfirmMarkingCodeParams>(data);
        }
    }
}
