/*
 * Checks a check against fixed rules and throws a KKMException built from a custom error code on
 * the first broken rule. INNs are compared as numbers, and any position with zero quantity is
 * rejected.
 */
using System;
using System.Linq;

using log4net;

using WinPos.Model.Enum;

namespace WinPos.Helpers
{
    public static class CheckValidatorHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void ValidateInn(Model.Check check, string inn)
        {
            Logger.Info("Проверка ИНН");
            // A null company INN skips the check. Both sides go through Convert.ToInt64, so
            // leading zeros are ignored ("0123" equals "123"), and a non-numeric value throws
            // FormatException.
            if (check.Company.Inn != null && Convert.ToInt64(check.Company.Inn) != Convert.ToInt64(inn))
            {
                Logger.Error($"ИНН кассы {Convert.ToInt64(check.Company.Inn)} не совпадает с ИНН профиля {Convert.ToInt64(inn)}");
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.IncorrectINN);
            }
        }

        public static void ValidateQuantity(Model.Check check)
        {
            // Only a quantity of exactly zero fails; negative quantities pass.
            if (check.Positions.Count(position => position.Quantity == decimal.Zero) != 0)
            {
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.ZeroQuantityError);
            }
        }
    }
}
