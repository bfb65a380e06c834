/*
 * Defines the four calculation signs of a correction, numbered 1 to 4, and turns each into its
 * Russian label for display.
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Признак расчета
    /// </summary>
    public enum CorrectionCalculationSign
    {
        /// <summary>
        /// 1-Приход
        /// </summary>
        Receipt = 1,

        /// <summary>
        /// 2-Возврат прихода
        /// </summary>
        ReceiptReturn = 2,

        /// <summary>
        /// 3-Расход
        /// </summary>
        Expense = 3,

        /// <summary>
        /// 4-Возврат расхода
        /// </summary>
        ExpenseReturn = 4
    }

    public static class CorrectionCalculationSignExtensions
    {
        /// <summary>
        /// Returns the label by exact match. 0, which is the default of an unset field, and any
        /// value above 4 are outside the enum and get the fixed fallback string.
        /// </summary>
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

            return "unknonw";
        }
    }

}
