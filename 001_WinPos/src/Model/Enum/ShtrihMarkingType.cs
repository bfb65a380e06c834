/*
 * Lists product-code kinds for a marking code, each as a fixed 16-bit constant, and gives each a
 * Russian description.
 */
using System;

namespace WinPos.Model.Enum
{
    public enum ShtrihMarkingType
    {
        /// <summary>
        /// Unknown is 0, which is the default, so an unset field reads as Unknown and gets that
        /// member's text.
        /// </summary>
        Unknown = 0x0,
        /// <summary>
        /// Values must match the reported numbers exactly. They are neither ordered nor
        /// consecutive, so no range test can replace the switch.
        /// </summary>
        EAN8 = 0x4508,
        EAN13 = 0x450D,
        ITF14 = 0x490E,
        GS1M = 0x444D,
        OSU_EAN8 = 0x4F08,
        OSU_EAN13 = 0xB937,
        OSU_GTIN_ITF14 = 0xB938,
        RF_mark = 0x5246,
        EGAIS20 = 0xC514,
        EGAIS30 = 0xC51E,
    }

    public static class ShtrihMarkingTypeExtensions
    {
        public static string ToDescription(this ShtrihMarkingType entity)
        {
            switch (entity)
            {
                case ShtrihMarkingType.Unknown:
                    return "Нераспознанный вид товара";
                case ShtrihMarkingType.EAN8:
                    return "EAN-18, UPC-E";
                case ShtrihMarkingType.EAN13:
                    return "EAN-13, UPC-A";
                case ShtrihMarkingType.ITF14:
                    return "ITF-14";
                case ShtrihMarkingType.GS1M:
                    return "GS1 Data Matrix или Data Matrix маркировки";
                case ShtrihMarkingType.OSU_EAN8:
                    return "ОСУ EAN-8";
                case ShtrihMarkingType.OSU_EAN13:
                    return "ОСУ EAN-13";
                case ShtrihMarkingType.OSU_GTIN_ITF14:
                    return "ОСУ GTIN ITF14";
                case ShtrihMarkingType.RF_mark:
                    return "Средства идентификации (RF метка) мехового изделия";
                case ShtrihMarkingType.EGAIS20:
                    return "Кодировка ЕГАИС 2.0 в формате PDF417";
                case ShtrihMarkingType.EGAIS30:
                    return "Кодировка ЕГАИС 3.0 в формате Data Matrix";
            }

            // An unlisted code prints as a decimal number, so 0x1234 appears as "Тим маркировки не
            // определен: 4660".
            return $"Тим маркировки не определен: {entity}";
        }
    }
}
