using System.ComponentModel;
using System.Runtime.Serialization;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Implicit values: Ok=0, NotFound=1, OutDated=2. Ok is also the default, and inserting a
    /// member shifts the values after it.
    /// </summary>
    public enum DriverStatus
    {
        Ok,
        NotFound,
        OutDated
    }

    /// <summary>
    /// Константы ККМ, ограничения параметров и строковых данных. В процентах записаны значение для людей (10%=10)
    /// </summary>
    public static class KkmConstants
    {
        /// <summary>
        /// Максимальная длина строки имени товара для ФФД 1.0
        /// </summary>
        public const int ProductNameLengthFfd10 = 64;
        /// <summary>
        /// Максимальная длина строки имени товара для ФФД 1.05
        /// </summary>
        public const int ProductNameLengthFfd105 = 128;
        /// <summary>
        /// Макс длина строки A16
        /// </summary>
        public const int LengthString16 = 16;
        /// <summary>
        /// Макс длина строки A64
        /// </summary>
        public const int LengthString64 = 64;
        /// <summary>
        /// Макс длина строки A256
        /// </summary>
        public const int LengthString256 = 256;
        /// <summary>
        /// Адрес сайта для проверки чека
        /// </summary>
        public const string AddressSiteInspections = "www.nalog.ru";
        /// <summary>
        /// Пока что обработка марок только онлайн
        /// </summary>
        public const int MarkingProcessingMode = 0;
    }

    /// <summary>
    /// Description holds the display name. No member is 0, so default(KkmTypeEnum) names no maker.
    /// </summary>
    public enum KkmTypeEnum
    {
        [Description("АТОЛ")]
        ATOL = 1,
        [Description("Штрих")]
        SHTRIH = 2,
        [Description("РР Электро")]
        DRAVANO = 3
    }

    /// <summary>
    /// No member is 0, so the default value names no status. 255 is the largest value that fits in
    /// one byte.
    /// </summary>
    public enum PlaningMarkingStatus
    {
        /// <summary>
        /// Штучный товар реализован
        /// </summary>
        PieceProductIsSold = 1,
        /// <summary>
        /// Товар, учитываемый в метрах,находится на стадии реализации
        /// </summary>
        DimensionalProductInRealizationStage = 2,
        /// <summary>
        /// Штучный товар возвращен
        /// </summary>
        PieceProductReturned = 3,
        /// <summary>
        /// Часть штучного товара возвращена
        /// </summary>
        PartProductReturned = 4,
        /// <summary>
        /// Остаток штучного товара находится на стадии реализации
        /// </summary>
        PieceProductInRealizationStage = 5,
        /// <summary>
        /// Товар, учитываемый в метрах, реализован
        /// </summary>
        DimensionalProductIsSold = 6,
        /// <summary>
        /// В момент регистрации чека онлайн-ККТ не смогла получить ответ о статусе товара по коду маркировки от анализатора кода
        /// маркировки. В этом случае товар не выбывает из оборота, и документы в электронной форме
        /// не формируются. По данному факту необходимо провести дополнительные процедуры
        /// разбирательств
        /// </summary>
        ProductStatusNotChanged = 255
    }

    /// <summary>
    /// Values start at 1; see KkmSessionStatus for the offset between the two enums.
    /// </summary>
    public enum RpcShiftStateEnum
    {
        CLOSED_SESSION = 1,
        OPEN_SESSION = 2,
        SESSION_EXPIRED = 3
    }

    /// <summary>
    /// Explicit values 0–5. HAVE_PAPER is 0 and therefore the default.
    /// </summary>
    public enum ShtrihKkmAdvancedMode
    {
        HAVE_PAPER = 0,
        NO_PAPER_PASSIVE = 1,
        NO_PAPER_ACTIVE = 2,
        AFTER_NO_PAPER_ACTIVE = 3,
        PRINT_LONG = 4,
        PRINT = 5
    }

    /// <summary>
    /// Sparse values: 1 and 5–7 have no name. Casting such a raw mode number yields a value that
    /// Enum.IsDefined rejects and that matches none of these members.
    /// </summary>
    public enum ShtrihKkmMode
    {
        WORK_MODE = 0,
        OPEN_SESSION = 2,
        OPEN_SESSION_EXPIRED = 3,
        CLOSED_SESSION = 4,
        HAVE_OPEN_DOCUMENT = 8
    }

}
