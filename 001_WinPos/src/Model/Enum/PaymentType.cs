using System.Runtime.Serialization;
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Тип типы оплаты
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// Наличными
        /// </summary>
        Cash = 0,
        /// <summary>
        /// Безналичными
        /// </summary>
        Card = 1,
        /// <summary>
        /// Предварительная оплата (аванс).
        /// </summary>
        Prepayment = 2,
        /// <summary>
        /// Постоплата (кредит)
        /// </summary>
        Credit = 3,
        /// <summary>
        /// 	Иная форма оплаты (встречное предоставление)
        /// </summary>
        [EnumMember(Value = "counter_provisioning")]
        CounterProvisioning = 5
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
