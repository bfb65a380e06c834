using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Members carry no explicit values, so order defines the numbers 0 to 4; reordering changes
    /// stored or sent values.
    /// </summary>
    public enum PaymentType
    {
        Cash,
        Card,
        Prepayment,
        Credit,
        CounterProvisioning
    }

    /// <summary>
    /// Captions read as the end of a phrase, such as paid "by cash", so they start in lower case.
    /// </summary>
    public static class PaymentTypeExtensions
    {
        /// <summary>
        /// Card is rendered as electronic money, which covers all non-cash means.
        /// </summary>
        public static string ToDescription(this PaymentType entity)
        {
            switch (entity)
            {
                case PaymentType.Cash:
                    return "наличными";
                case PaymentType.Card:
                    return "электронными деньгами";
                case PaymentType.Prepayment:
                    return "предоплатой (зачет аванса и/или предыдущих платежей)";
                case PaymentType.Credit:
                    return "постоплатой (кредит)";
                case PaymentType.CounterProvisioning:
                    return "встречным предоставлением";
            }

            // Fallback for values outside the enum.
            return "unknonw";
        }
    }
}
