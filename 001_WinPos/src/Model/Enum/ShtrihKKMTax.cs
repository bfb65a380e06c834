/*
 * Numbers the VAT rates 1 to 12 in a separate enum and maps each to the same Russian display
 * names.
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Mirrors DravaNoKKMTax value for value. A change to one should be made to the other.
    /// </summary>
    public enum ShtrihKKMTax
    {
        /// <summary>
        /// Because this is a distinct type, it converts to DravaNoKKMTax only through a cast via
        /// its number. (DravaNoKKMTax)(int)ShtrihKKMTax.TAX_VAT22 gives TAX_VAT22 because both are
        /// 11, and renumbering either side would silently change that result.
        /// </summary>
        TAX_VAT20 = 1,
        TAX_VAT10 = 2,
        TAX_VAT0 = 3,
        TAX_NO = 4,
        TAX_VAT120 = 5,
        TAX_VAT110 = 6,
        TAX_VAT5 = 7,
        TAX_VAT7 = 8,
        TAX_VAT105 = 9,
        TAX_VAT107 = 10,
        TAX_VAT22 = 11,
        TAX_VAT122 = 12
    }

    public static class ShtrihKKMTaxExtensions
    {
        public static string ToDescription(this ShtrihKKMTax entity)
        {
            switch (entity)
            {
                case ShtrihKKMTax.TAX_VAT20:
                    return "НДС 20%";
                case ShtrihKKMTax.TAX_VAT10:
                    return "НДС 10%";
                case ShtrihKKMTax.TAX_VAT0:
                    return "НДС 0%";
                case ShtrihKKMTax.TAX_NO:
                    return "Без НДС";
                case ShtrihKKMTax.TAX_VAT120:
                    return "НДС 20/120";
                case ShtrihKKMTax.TAX_VAT110:
                    return "НДС 10/110";
                case ShtrihKKMTax.TAX_VAT5:
                    return "НДС 5%";
                case ShtrihKKMTax.TAX_VAT7:
                    return "НДС 7%";
                case ShtrihKKMTax.TAX_VAT105:
                    return "НДС 5/105";
                case ShtrihKKMTax.TAX_VAT107:
                    return "НДС 7/107";
                case ShtrihKKMTax.TAX_VAT22:
                    return "НДС 22%";
                case ShtrihKKMTax.TAX_VAT122:
                    return "НДС 22/122";
            }

            // An undefined value such as 13 returns "Ошибочное значение НДС: 13" instead of
            // throwing.
            return $"Ошибочное значение НДС: {entity}";
        }
    }
}
