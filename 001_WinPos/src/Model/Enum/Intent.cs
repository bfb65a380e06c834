using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// "Назначение документа"
    /// </summary>
    public enum Intent
    {
        // Чек прихода
        Sell,
        // Чек возврата прихода
        SellReturn,
        // Чек расхода
        Buy,
        // Чек возврата расхода
        BuyReturn,
        // Чек коррекции прихода
        SellCorrection,
        // Чек коррекции возврата прихода
        SellReturnCorrection,
        // Чек коррекции расхода
        BuyCorrection,
        // Чек коррекции возврата расхода
        BuyReturnCorrection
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
            }

            // The text is passed as the parameter name argument of the exception, not as its
            // message.
            throw new ArgumentOutOfRangeException($"Не известный тип чека. Полученное значение: {entity}");
        }
    }
}
