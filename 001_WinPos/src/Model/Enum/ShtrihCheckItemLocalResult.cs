/*
 * Lists the results of checking a marking code, with the Russian text for each.
 */
using System;

namespace WinPos.Model.Enum
{
    public enum ShtrihCheckItemLocalResult
    {
        /// <summary>
        /// The values are written in hex but are simply 0 to 3.
        /// </summary>
        NoCheckWasPerformed = 0x0,
        Reliable = 0x1,
        UnReliable = 0x2,
        FNMNoKey = 0x3,
    }

    public static class ShtrihCheckItemLocalResultExtensions
    {
        public static string ToDescription(this ShtrihCheckItemLocalResult entity)
        {
            switch (entity)
            {
                case ShtrihCheckItemLocalResult.NoCheckWasPerformed:
                    return "Проверка не проводилась для симметричной криптографической системы";
                case ShtrihCheckItemLocalResult.Reliable:
                    return "Код маркировки проверен, достоверный";
                case ShtrihCheckItemLocalResult.UnReliable:
                    return "Код маркировки проверен, недостоверный";
                case ShtrihCheckItemLocalResult.FNMNoKey:
                    return "Проверка не проводилась (симметричная криптографическая система, но в ФН-М нет ключа с идентификатором КПКИЗ.ид)";
            }

            // For an undefined value the interpolation yields only the number, so 7 becomes "7"
            // with no explanatory text.
            return $"{entity}";
        }
    }
}
