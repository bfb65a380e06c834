/*
 * Maps each mark status to a one-letter code for storage.
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Статусы для csv
    /// </summary>
    public enum Mark
    {
        Get = 0,
        Delete = 1,
        Error = 2,
        Print = 3
    }

    public static class MarkExtensions
    {
        public static string ToDBString(this Mark status)
        {
            switch (status)
            {
                case Mark.Delete:
                    return "D";
                case Mark.Error:
                    return "E";
                case Mark.Print:
                    return "P";
                case Mark.Get:
                    return "?";
            }

            // Get and any undefined value both give "?", so a stored "?" cannot tell them apart.
            return "?";
        }
    }
}
