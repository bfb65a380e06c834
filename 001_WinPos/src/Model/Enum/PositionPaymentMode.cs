using System.Runtime.Serialization;
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Признак способа расчета
    /// </summary>
    public enum PositionPaymentMode
    {
        /// <summary>
        /// Полная предварительная оплата до момента передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "pre_payment_full")]
        PrePaymentFull = 1,

        /// <summary>
        /// Частичная предварительная оплата до момента передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "pre_payment_part")]
        PrePaymentPart = 2,

        /// <summary>
        /// 	Аванс
        /// </summary>
        [EnumMember(Value = "advance")]
        Advance = 3,

        /// <summary>
        /// Полная оплата, в том числе с учетом аванса (предварительной оплаты) в момент передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "full_payment")]
        FullPayment = 4,

        /// <summary>
        /// Частичная оплата предмета расчета в момент его передачи с последующей оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit_part")]
        CreditPart = 5,

        /// <summary>
        /// Передача предмета расчета без его оплаты в момент его передачи с последующей оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit")]
        Credit = 6,

        /// <summary>
        /// Оплата предмета расчета после его передачи с оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit_pay")]
        CreditPay = 7
    }

    /// <summary>
    /// Captions add the printed short form in quotes after the full wording, except for Advance.
    /// </summary>
    public static class PositionPaymentModeExtensions
    {
        /// <summary>
        /// Each of the seven members has its own case.
        /// </summary>
        public static string ToDescription(this PositionPaymentMode entity)
        {
            switch (entity)
            {
                case PositionPaymentMode.PrePaymentFull:
                    return "полная предварительная оплата до момента передачи предмета расчета «ПРЕДОПЛАТА 100 %»";
                case PositionPaymentMode.PrePaymentPart:
                    return "частичная предварительная оплата до момента передачи предмета расчета - «ПРЕДОПЛАТА»";
                case PositionPaymentMode.FullPayment:
                    return "полная оплата, в том числе с учетом аванса (предварительной оплаты) в момент передачи предмета расчета - «ПОЛНЫЙ РАСЧЕТ»";
                case PositionPaymentMode.Advance:
                    return "аванс";
                case PositionPaymentMode.CreditPart:
                    return "частичная оплата предмета расчета в момент его передачи с последующей оплатой в кредит - «ЧАСТИЧНЫЙ РАСЧЕТ И КРЕДИТ»";
                case PositionPaymentMode.Credit:
                    return "передача предмета расчета без его оплаты в момент его передачи с последующей оплатой в кредит - «ПЕРЕДАЧА В КРЕДИТ»";
                case PositionPaymentMode.CreditPay:
                    return "оплата предмета расчета после его передачи с оплатой в кредит (оплата кредита) - «ОПЛАТА КРЕДИТА»";
            }

            // Fallback for values outside the enum, including 0.
            return "unknonw";
        }
    }
}
