using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Вид товара (тип представления маркировки штриходом)
    /// </summary>
    public enum ShtrihMarkingType
    {
        /// <summary>
        /// Нераспознанный вид товара
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// EAN-18, UPC-E
        /// </summary>
        EAN8 = 1,
        /// <summary>
        /// EAN-13, UPC-A
        /// </summary>
        EAN13 = 2,
        /// <summary>
        /// ITF-14
        /// </summary>
        ITF14 = 3,
        /// <summary>
        /// GS1 Data Matrix или Data Matrix маркировки
        /// </summary>
        GS1M = 4,
        /// <summary>
        /// ОСУ EAN-8
        /// </summary>
        OSU_EAN8 = 5,
        /// <summary>
        /// ОСУ EAN-13
        /// </summary>
        OSU_EAN13 = 6,
        /// <summary>
        /// ОСУ GTIN ITF14
        /// </summary>
        OSU_GTIN_ITF14 = 7,
        /// <summary>
        /// Средства идентификации (RF метка) мехового изделия
        /// </summary>
        RF_mark = 8,
        /// <summary>
        /// Кодировка ЕГАИС 2.0 в формате PDF417
        /// </summary>
        EGAIS20 = 9,
        /// <summary>
        /// Кодировка ЕГАИС 3.0 в формате Data Matrix
        /// </summary>
        EGAIS30 = 10
    }

    /// <summary>
    /// Captions for how the goods marking is presented; 0 means the kind was not recognised.
    /// </summary>
    public static class ShtrihMarkingTypeExtensions
    {
        /// <summary>
        /// The caption for EAN8 reads "EAN-18" while the member comment says the same; both are
        /// kept as they stand.
        /// </summary>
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

            // An undefined value gives a caption with the raw value instead of throwing.
            return $"Тим маркировки не определен: {entity}";
        }
    }
}
