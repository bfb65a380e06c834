using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Тип документа
    /// </summary>
    public enum Intent
    {
        /// <summary>
        /// 1-Продажа
        /// </summary>
        Sell = 1,

        /// <summary>
        /// 2-Возврат продажи
        /// </summary>
        SellReturn = 2,

        /// <summary>
        /// 4-Покупка
        /// </summary>
        Buy = 4,

        /// <summary>
        /// 5-Возврат покупки
        /// </summary>
        BuyReturn = 5,

        /// <summary>
        /// Чек коррекции для Продажи
        /// </summary>
        SellCorrection = 7,

        /// <summary>
        /// Чек коррекции для возврата продажи 
        /// </summary>
        SellReturnCorrection = 8,

        /// <summary>
        /// Чек коррекции для Покупки
        /// </summary>
        BuyCorrection = 9,

        /// <summary>
        /// Чек коррекции для возврата покупки 
        /// </summary>
        BuyReturnCorrection = 10,

        /// <summary>
        /// Регистрация полученного аванса (у драйвера Атол такого типа чека нет, номер следует за ними)
        /// </summary>
        RegisterAdvanceReceived = 11,

        /// <summary>
        /// Чек коррекции регистрации полученного аванса
        /// </summary>
        RegisterAdvanceReceivedCorrection = 12,

        /// <summary>
        /// Зачет аванса
        /// </summary>
        UseAdvance = 13,

        /// <summary>
        /// Чек коррекции зачета аванса
        /// </summary>
        UseAdvanceCorrection = 14
    }

    /// <summary>
    /// Captions for the document purpose, used when reporting a receipt kind.
    /// </summary>
    public static class IntentExtensions
    {
        /// <summary>
        /// Unlike the other caption helpers this one throws on an unknown value, so an undefined
        /// purpose stops the caller.
        /// </summary>
        public static string ToDescription(this Intent entity)
        {
            switch (entity)
            {
                case Intent.Sell:
                    return "чек прихода (продажа)";
                case Intent.SellReturn:
                    return "чек возврата прихода(продажи)";
                case Intent.Buy:
                    return "чек расхода (покупки)";
                case Intent.BuyReturn:
                    return "чек возврата расхода (покупки)";
                case Intent.SellCorrection:
                    return "чек коррекции прихода";
                case Intent.SellReturnCorrection:
                    return "чек коррекции возврата прихода";
                case Intent.BuyCorrection:
                    return "чек коррекции расхода";
                case Intent.BuyReturnCorrection:
                    return "чек коррекции возврата расхода";
                case Intent.RegisterAdvanceReceived:
                    return "чек регистрации полученного аванса";
                case Intent.RegisterAdvanceReceivedCorrection:
                    return "чек коррекции регистрации полученного аванса";
                case Intent.UseAdvance:
                    return "чек зачета аванса";
                case Intent.UseAdvanceCorrection:
                    return "чек коррекции зачета аванса";
            }

            // The text is passed as the parameter name argument of the exception, not as its
            // message.
            throw new ArgumentOutOfRangeException($"Не известный тип чека. Полученное значение: {entity}");
        }
    }
}
