using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Values start at 1, so a zero value, as in an unset number field, matches no member.
    /// </summary>
    public enum CorrectionCalculationSign
    {
        // Приход
        Receipt = 1,
        // Возврат прихода
        ReceiptReturn = 2,
        // Расход
        Expense = 3,
        // Возврат расхода
        ExpenseReturn = 4,
    }

    /// <summary>
    /// Captions for the calculation sign of a correction receipt.
    /// </summary>
    public static class CorrectionCalculationSignExtensions
    {
        public static string ToDescription(this CorrectionCalculationSign entity)
        {
            switch (entity)
            {
                case CorrectionCalculationSign.Receipt:
                    return "Приход";
                case CorrectionCalculationSign.ReceiptReturn:
                    return "Возврат прихода";
                case CorrectionCalculationSign.Expense:
                    return "Расход";
                case CorrectionCalculationSign.ExpenseReturn:
                    return "Возврат расхода";
            }

            // Fallback for values outside the enum, including 0.
            return "unknonw";
        }
    }

}
