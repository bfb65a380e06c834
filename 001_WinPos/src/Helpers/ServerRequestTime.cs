/*
 * Holds the setting name, the minimum and default values, and the labelled choices for how long a
 * server request may wait, in seconds.
 */
using System.Collections.Generic;

namespace WinPos.Helpers
{
    public static class ServerRequestTime
    {
        public const string ParameterName = "serverRequestTimeout";
        public const int MinimalRequestTime = 5;
        /// <summary>
        /// This default is also a key of the options, so it has a label.
        /// </summary>
        public const int DefaultRequestTime = 30;
        /// <summary>
        /// Keys are timeouts in seconds.
        /// </summary>
        public static readonly Dictionary<int, string> AvailibleOptions = new Dictionary<int, string>()
        {
            {DefaultRequestTime, "Стандартная"},
            {15, "Увеличенная"},
            {MinimalRequestTime, "Максимальная"}
        };
    }
}
