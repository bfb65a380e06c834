/*
 * Lists printer states and gives each a Russian label for display.
 */
using System;

namespace WinPos.Model.Enum
{
    public enum PrinterStatus
    {
        /// <summary>
        /// The members have no explicit numbers, so Unknown is 0 and the rest follow as 1 to 5.
        /// Inserting a member shifts every later value and changes the meaning of any number stored
        /// elsewhere.
        /// </summary>
        Unknown,
        //Загрузка
        Init,
        //Ожидает
        Waiting,
        //Работает
        Printing,
        //Ошибка
        Error,
        //Остановлен
        Stop
    }

    public static class PrinterStatusExtensions
    {
        public static string ToRuString(this PrinterStatus status)
        {
            switch (status)
            {
                case PrinterStatus.Init:
                    return "Загрузка";
                case PrinterStatus.Waiting:
                    return "Ожидает";
                case PrinterStatus.Printing:
                    return "Работает";
                case PrinterStatus.Error:
                    return "Ошибка";
                case PrinterStatus.Stop:
                    return "Остановлен";
                // Unknown has no case and lands here together with undefined values, giving
                // "Неопределенное состояние".
                default:
                    return "Неопределенное состояние";
            }
        }
    }
}
