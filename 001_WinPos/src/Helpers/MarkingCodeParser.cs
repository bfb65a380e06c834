/*
 * Translates marking-code check status codes into Russian descriptions, decides which codes count
 * as acceptable, and turns a scanned value that may be Base64 into marking-code text. The
 * description table and the acceptable-code list are separate, so a code can have a description
 * and still be rejected.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WinPos.Helpers
{
    public static class MarkingCodeParser
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Codes 16, 17 and 19 repeat the texts of 0, 1 and 3, with a note that the register runs
        /// in autonomous mode.
        /// </summary>
        private static Dictionary<int, string> statuses = new Dictionary<int, string>
            {
                {0, "Проверка КП КМ не выполнена, статус товара ОИСМ не проверен" },
                {1, "Проверка КП КМ выполнена в ФН с отрицательным результатом, статус товара ОИСМ не проверен" },
                {3, "Проверка КП КМ выполнена с положительным результатом, статус товара ОИСМ не проверен"},
                {16, "Проверка КП КМ не выполнена, статус товара ОИСМ не проверен (ККТ функционирует в автономном режиме)"},
                {17, "Проверка КП КМ выполнена в ФН с отрицательным результатом, статус товара ОИСМ не проверен (ККТ функционирует в автономном режиме)"},
                {19, "Проверка КП КМ выполнена в ФН с положительным результатом, статус товара ОИСМ не проверен (ККТ функционирует в автономном режиме)"},
                {5, "Проверка КП КМ выполнена с отрицательным результатом, статус товара у ОИСМ некорректен" },
                {7, "Проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ некорректен" },
                {15, "Проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ корректен"},
            };

        /// <summary>
        /// Acceptable codes; 1, 5, 7 and 17 have descriptions above but are not in this list.
        /// </summary>
        private static List<int> validValues = new List<int> { 0, 3, 16, 19, 15 };

        public static string GetMarkingCodeStatusDescription(int value)
        {
            try
            {
                // An unknown code such as 2 throws KeyNotFoundException, which is logged and
                // answered with a fixed fallback text.
                return statuses[value];
            }
            catch (KeyNotFoundException)
            {
                Logger.Error($"{value} не найдено в словаре");
                return "Неопределенное значение";
            }
        }

        public static bool IsMarkingCodeValid(int value)
        {
            return validValues.Contains(value);
        }

        public static string GetMarkingCodeString(object obj)
        {
            try
            {
                // Example: "YWJj" decodes to the bytes 97, 98, 99, all printable, so "abc" is
                // returned; a null obj makes FromBase64String throw, and null comes back from the
                // catch.
                var bytes = Convert.FromBase64String((string)obj);
                return IsMarkingCodeText(bytes) ? Encoding.UTF8.GetString(bytes) : (string)obj;
            }
            catch
            {
                // Any decoding failure falls back to the raw value, as does plain text that is
                // also valid Base64.
                return (string)obj;
            }
        }

        /// <summary>
        /// A marking code is printable ASCII with group separators (29). Plain text that is also
        /// valid Base64, such as an EAN-8 "46012345", decodes to bytes that are not.
        /// </summary>
        public static bool IsMarkingCodeText(byte[] bytes)
        {
            return bytes.All(b => b == 29 || (b >= 32 && b <= 126));
        }

    }
}
