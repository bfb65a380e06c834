/*
 * Lists the outcomes of a local marking-code check in the fiscal drive, with the Russian text for
 * each.
 */
using System;

namespace WinPos.Model.Enum
{
    public enum ShtrihCheckItemLocalError
    {
        /// <summary>
        /// Verified is 0, which is the enum's default, so an unset value reads as verified.
        /// </summary>
        Verified = 0,
        IsNotSubjectToVerification = 1,
        FNNotVerificationKey = 2,
        CheckingIsNotPossible = 3,
        FNInternalError = 4,
    }

    public static class ShtrihCheckItemLocalErrorExtensions
    {
        public static string ToDescription(this ShtrihCheckItemLocalError entity)
        {
            switch (entity)
            {
                case ShtrihCheckItemLocalError.Verified:
                    return "КМ проверен в ФН";
                case ShtrihCheckItemLocalError.IsNotSubjectToVerification:
                    return "КМ данного типа не подлежит проверки в ФН";
                case ShtrihCheckItemLocalError.FNNotVerificationKey:
                    return "ФН не содержит ключ проверки кода этого КМ";
                case ShtrihCheckItemLocalError.CheckingIsNotPossible:
                    return "Проверка невозможна, т.к. отсутствуют идентификаторы применения GS1 91 и/или 92 или их формат неверный";

                case ShtrihCheckItemLocalError.FNInternalError:
                    return "Внутренняя ошибка в ФН при проверке КМ";
            }

            // Values beyond 4 are reported with their number, so 6 gives "Иная ошибка локальной
            // проверки: 6".
            return $"Иная ошибка локальной проверки: {entity}";
        }
    }
}
