using Newtonsoft.Json.Converters;

namespace WinPos.Utils
{
    /// <summary>
    /// Reads and writes a date in the format given to the attribute.
    /// </summary>
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
