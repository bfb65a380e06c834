/*
 * Names the two correction types, self-initiated and by order, and gives each its Russian label.
 * Self is 0, so an unset value reads as Self.
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Тип коррекции
    /// </summary>
    public enum CorrectionType
    {
        /// <summary>
        /// 0-Самостоятельно
        /// </summary>
        Self = 0,

        /// <summary>
        /// 1-По предписанию
        /// </summary>
        Forced = 1
    }

    public static class CorrectionTypeExtensions
    {
        /// <summary>
        /// Any value other than 0 or 1 returns the fallback string.
        /// </summary>
        public static string ToDescription(this CorrectionType entity)
        {
            switch (entity)
            {
                case CorrectionType.Self:
                    return "Самостоятельно";
                case CorrectionType.Forced:
                    return "По предписанию";
            }

            return "unknonw";
        }
    }
}
