using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Values start at 1; 0, which the fiscal string sends for an undefined method, matches no
    /// member.
    /// </summary>
    public enum PositionPaymentMode
    {
        // полная предварительная оплата до момента передачи предмета расчета
        PrePaymentFull = 1,
        // частичная предварительная оплата до момента передачи предмета расчета
        PrePaymentPart = 2,
        // полная оплата, в том числе с учетом аванса (предварительной оплаты) в момент передачи предмета расчета
        FullPayment = 3,
        // аванс
        Advance = 4,
        // частичная оплата предмета расчета в момент его передачи с последующей оплатой в кредит
        CreditPart = 5,
        // передача предмета расчета без его оплаты в момент его передачи с последующей оплатой в кредит
        Credit = 6,
        // оплата предмета расчета после его передачи с оплатой в кредит (оплата кредита)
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
