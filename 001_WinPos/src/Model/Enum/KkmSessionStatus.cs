/*
 * Lists the three shift states and gives each a Russian label.
 */
using System;

namespace WinPos.Model.Enum
{
    // Статус смены
    public enum KkmSessionStatus
    {
        // Закрыта
        Closed = 0,
        // Открыта
        Opened = 1,
        // Превысила 24 часа
        Expired = 2
    }

    public static class SessionStatusExtensions
    {
        public static string ToDescription(this KkmSessionStatus entity)
        {
            switch (entity)
            {
                case KkmSessionStatus.Opened:
                    return "Открыта";
                case KkmSessionStatus.Expired:
                    return "Превысила 24 часа";
                // The default branch covers Closed and every undefined value, so
                // (KkmSessionStatus)5 is also shown as "Закрыта".
                default:
                    return "Закрыта";
            }
        }
    }
}
