using System;

using log4net;

using WinPos.Model.Enum;

namespace WinPos.Helpers
{
    /// <summary>
    /// Исключение, возникающее при конфигурации ККМ
    /// </summary>
    public class KKMException : Exception
    {
        /// <summary>
        /// The base Exception message stays at its default; the readable text lives only in
        /// ErrorDecription.
        /// </summary>
        public KKMException(int errorCode, string errorDecription)
        {
            this.ErrorCode = errorCode;
            this.ErrorDecription = errorDecription;
        }

        #region Public Properties

        /// <summary>
        /// Код ошибки
        /// </summary>
        public int ErrorCode { get; }

        /// <summary>
        /// Описание ошибки
        /// </summary>
        public string ErrorDecription { get; }

        #endregion

        public static class KKMExceptionExtension
        {
            public static KKMException FromCode(int code)
            {
                // The cast accepts codes that are not defined, so an unknown code still
                // builds an exception and its description depends on ToDescription.
                return new KKMException(code, ((KkmCustomError)code).ToDescription());
            }
        }
    }

    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }
    }
}
