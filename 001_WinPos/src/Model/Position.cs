/*
 * Holds one line item of a Check in the common shape that both converting constructors fill; it
 * has no behavior of its own and no JSON names, so it serializes under its C# property names.
 */
using Atol.Drivers10.Fptr;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    public class Position
    {
        public string Name { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Summed directly into the "no" and "0" correction totals.
        /// </summary>
        public decimal Total { get; set; }

        public decimal Discount { get; set; }

        /// <summary>
        /// Must be non-null when correction totals are built. v2 rebuilds it from the rate string,
        /// and v1 copies it as given.
        /// </summary>
        public Vat Vat { get; set; }

        public PositionPaymentMode CalculationMethod { get; set; }

        public PositionItemType CalculationSubject { get; set; }

        public AgentInfo AgentInfo { get; set; }

        public SupplierInfo SupplierInfo { get; set; }

        public int Department { get; set; }

        /// <summary>
        /// Never null after conversion, because both constructors fall back to Measure(0).
        /// </summary>
        public Measure MeasurementUnit { get; set; }

        public string CountryOfOrigin { get; set; }

        public string CustomsDeclaration { get; set; }

        public decimal ExciseAmount { get; set; }

        public string UserData { get; set; }

        public List<SectoralCheckProps> SectoralItemProps { get; set; }

        public MarkQuantity MarkQuantity { get; set; }

        public MarkCode MarkCode { get; set; }

        public bool Wholesale { get; set; }

        public PlaningMarkingStatus PlannedStatus { get; set; }
    }
}
