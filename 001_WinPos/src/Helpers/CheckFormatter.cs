using System;
using System.Collections.Generic;
using WinPos.Model;

namespace WinPos.Helpers
{
    public static class CheckFormatter
    {
        /// <summary>
        /// Splits every position whose price times quantity differs from its total into positions
        /// whose price times quantity equal their totals; the receipt's total stays the same. For
        /// example, 3 pcs priced 4.00 with a total of 10.00 become 1 pc at 3.34 and 2 pcs at 3.33.
        /// </summary>
        public static Check FormatPositions(Check check)
        {
            var positions = new List<Position>();
            foreach (var position in check.Positions)
            {
                positions.Add(position);
                if (position.Price * position.Quantity == position.Total || position.Quantity <= 0)
                {
                    continue;
                }

                // The unit price moves by the per-unit difference cut to whole kopecks; the kopecks
                // left over go one each to as many units, split off as a second position.
                var discount = DiscountHelper.CalcDiscount(position.Total, position.Price, position.Quantity);
                var price = position.Total < position.Price * position.Quantity ? position.Price - discount : position.Price + discount;
                var remainder = position.Total - price * position.Quantity;
                var step = remainder < 0 ? -0.01m : 0.01m;
                var count = remainder / step;

                // A fractional quantity can leave a part of a kopeck: such a position stays as it is.
                if (count != decimal.Truncate(count) || count >= position.Quantity)
                {
                    continue;
                }

                position.Price = price;
                if (count == 0)
                {
                    continue;
                }

                var part = new Position();
                foreach (var property in typeof(Position).GetProperties())
                {
                    property.SetValue(part, property.GetValue(position));
                }

                part.Quantity = count;
                part.Price = price + step;
                part.Total = part.Price * count;
                part.Discount = 0;
                part.ExciseAmount = 0;
                position.Quantity -= count;
                position.Total -= part.Total;
                if (position.Vat != null)
                {
                    var vatSum = position.Vat.Sum;
                    part.Vat = new Vat { Number = position.Vat.Number, Sum = Math.Round(vatSum * part.Total / (position.Total + part.Total), 2) };
                    position.Vat = new Vat { Number = position.Vat.Number, Sum = vatSum - part.Vat.Sum };
                }

                positions.Add(part);
            }

            check.Positions = positions;
            return check;
        }
    }
}
