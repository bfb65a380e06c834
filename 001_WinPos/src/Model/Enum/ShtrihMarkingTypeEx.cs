using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Расширенные типы маркировок
    /// </summary>
    public enum ShtrihMarkingTypeEx
    {
        /// <summary>
        /// КМ-88
        /// </summary>
        KM88 = 0,
        /// <summary>
        /// Симметричный
        /// </summary>
        Symmetrical = 1,
        /// <summary>
        /// Табачный
        /// </summary>
        Tobacco = 2,
        /// <summary>
        /// КМ-44
        /// </summary>
        KM44 = 3
    }

    /// <summary>
    /// Captions for the extended marking kinds, numbered from 0.
    /// </summary>
    public static class ShtrihMarkingTypeExExtensions
    {
        /// <summary>
        /// Each of the four members has its own case.
        /// </summary>
        public static string ToDescription(this ShtrihMarkingTypeEx entity)
        {
            switch (entity)
            {
                case ShtrihMarkingTypeEx.KM88:
                    return "КМ-88";
                case ShtrihMarkingTypeEx.Symmetrical:
                    return "Симметричный";
                case ShtrihMarkingTypeEx.Tobacco:
                    return "Табачный";
                case ShtrihMarkingTypeEx.KM44:
                    return "КМ-44";
            }

            // An undefined value gives a caption with the raw value instead of throwing.
            return $"Расширенный тип маркировки не определен: {entity}";
        }
    }
}
