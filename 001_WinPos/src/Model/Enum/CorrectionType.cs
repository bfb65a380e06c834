using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Explicit values 0 and 1 are what the correction data carries.
    /// </summary>
    public enum CorrectionType
    {
        // Самостоятельно
        Self = 0,
        // По предписанию
        Forced = 1,
    }

    /// <summary>
    /// Captions for who started the correction.
    /// </summary>
    public static class CorrectionTypeExtensions
    {
        public static string ToDescription(this CorrectionType entity)
        {
            switch (entity)
            {
                case CorrectionType.Self:
                    return "Самостоятельно";
                case CorrectionType.Forced:
                    return "По предписанию";
            }

            // Fallback for values outside the enum.
            return "unknonw";
        }
    }
}
