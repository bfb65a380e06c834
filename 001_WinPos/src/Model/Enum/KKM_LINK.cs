namespace WinPos.Model.Enum
{
    /// <summary>
    /// Способ подключения ККТ (значение ConnectionType драйвера)
    /// </summary>
    public enum KKM_LINK
    {
        /// <summary>
        /// 0-Локально через COM-порт
        /// </summary>
        COM = 0,

        /// <summary>
        /// 6-TCP-сокет
        /// </summary>
        TCPIP = 6
    }
}
