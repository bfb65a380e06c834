/*
 * Returns the per-unit gap between a line total and price times quantity, truncated to two
 * decimals.
 */
using System;

namespace WinPos.Helpers
{
    public static class DiscountHelper
    {
        public static decimal CalcDiscount(decimal total, decimal price, decimal quantity)
        {
            decimal discount = Math.Abs(total - (price * quantity)) / quantity * 100;
            // For total 20, price 7.5 and quantity 3: 2.5 / 3 × 100 = 83.33…, truncated to 83,
            // gives 0.83. A quantity of 0 throws DivideByZeroException.
            return decimal.Truncate(discount / 100 * 100) / 100;
        }
    }
}
