/*
 * Names four extended marking types, numbered 0 to 3, with a Russian label for each.
 */
using System;

namespace WinPos.Model.Enum
{
    public enum ShtrihMarkingTypeEx
    {
        KM88 = 0,
        Symmetrical = 1,
        Tobacco = 2,
        KM44 = 3,
    }

    public static class ShtrihMarkingTypeExExtensions
    {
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

            // Any other number is placed inside the error text, so 4 ends the message with ": 4".
            return $"Расширенный тип маркировки не определен: {entity}";
        }
    }
}
