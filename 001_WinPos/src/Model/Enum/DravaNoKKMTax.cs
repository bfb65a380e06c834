/*
 * Numbers the VAT rates 1 to 12 and maps each to a Russian display name such as "НДС 20%".
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// These indexes differ from the rate codes listed for FiscalString.Tax, such as 20, 120 or -1,
    /// so moving between the two needs an explicit mapping.
    /// </summary>
    public enum DravaNoKKMTax
    {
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

    public static class DravaNoKKMTaxExtensions
    {
        public static string ToDescription(this DravaNoKKMTax entity)
        {
            switch (entity)
            {
                case DravaNoKKMTax.TAX_VAT20:
                    return "НДС 20%";
                case DravaNoKKMTax.TAX_VAT10:
                    return "НДС 10%";
                case DravaNoKKMTax.TAX_VAT0:
                    return "НДС 0%";
                case DravaNoKKMTax.TAX_NO:
                    return "Без НДС";
                case DravaNoKKMTax.TAX_VAT120:
                    return "НДС 20/120";
                case DravaNoKKMTax.TAX_VAT110:
                    return "НДС 10/110";
                case DravaNoKKMTax.TAX_VAT5:
                    return "НДС 5%";
                case DravaNoKKMTax.TAX_VAT7:
                    return "НДС 7%";
                case DravaNoKKMTax.TAX_VAT105:
                    return "НДС 5/105";
                case DravaNoKKMTax.TAX_VAT107:
                    return "НДС 7/107";
                case DravaNoKKMTax.TAX_VAT22:
                    return "НДС 22%";
                case DravaNoKKMTax.TAX_VAT122:
                    return "НДС 22/122";
            }

            // Undefined values fall through to an error text built by interpolating the enum,
            // which prints the raw number. For example, 0, the type's default, gives "Ошибочное
            // значение НДС: 0".
            return $"Ошибочное значение НДС: {entity}";
        }
    }

}
