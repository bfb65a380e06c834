namespace WinPos.Model.Enum
{
    /// <summary>
    /// Значения ProcessingKMResult.StatusInfo (результат проверки КМ, тег 2106)
    /// </summary>
    public static class KMStatusInfo
    {
        /// <summary>
        /// 15 – проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ корректен
        /// </summary>
        public const int Ok = 15;

        /// <summary>
        /// 0 – проверка КП КМ не выполнена, статус товара ОИСМ не проверен
        /// </summary>
        public const int WrongRequestParameters = 0;
    }

    /// <summary>
    /// Значения ProcessingKMResult.HandleCode
    /// </summary>
    public static class KMHandleCode
    {
        /// <summary>
        /// 0 – не требуется предъявлять код маркировки
        /// </summary>
        public const int No = 0;

        /// <summary>
        /// 1 – требуется предъявить код маркировки
        /// </summary>
        public const int Mandatory = 1;
    }

    /// <summary>
    /// Значения ConfirmMarkingCodeParams.ConfirmationType; любое другое значение - отказ от реализации
    /// </summary>
    public static class ConfirmationKMType
    {
        /// <summary>
        /// 0 – реализация подтверждена
        /// </summary>
        public const int Confirm = 0;
    }
}
