/*
 * Checks that CheckFormatter.FormatPositions makes each position's price agree with its total. A
 * total that divides evenly only replaces the price, an uneven one splits the line in two, and
 * exact or fractional-quantity lines come back as they were. Each test builds a Check in memory
 * and reads the Positions of the returned check.
 */
using System.Collections.Generic;
using System.Linq;
using WinPos.Helpers;
using WinPos.Model;
using Xunit;

namespace WinPos.Tests
{
    public class CheckFormatterTests
    {
        [Fact]
        public void PriceWithoutRemainderOnlyChangesThePrice()
        {
            // Total 9.00 over quantity 3 gives 3.00, so the listed 3.10 is replaced and no second
            // line is needed.
            var check = new Check { Positions = new List<Position> { new Position { Price = 3.10m, Quantity = 3, Total = 9.00m } } };

            var position = Assert.Single(CheckFormatter.FormatPositions(check).Positions);

            Assert.Equal(3.00m, position.Price);
            Assert.Equal(3, position.Quantity);
            Assert.Equal(9.00m, position.Total);
        }

        [Fact]
        public void PriceWithRemainderIsSplitKeepingTotalAndVat()
        {
            var vat = new Vat { Number = "20", Sum = 1.67m };
            // 10.00 / 3 = 3.333..., and no two-decimal price times 3 gives back exactly 10.00.
            var check = new Check { Positions = new List<Position> { new Position { Name = "Товар", Price = 4m, Quantity = 3, Total = 10.00m, Vat = vat } } };

            var positions = CheckFormatter.FormatPositions(check).Positions;

            Assert.Equal(2, positions.Count);
            Assert.All(positions, p => Assert.Equal(p.Total, p.Price * p.Quantity));
            Assert.All(positions, p => Assert.Equal("Товар", p.Name));
            // One unit at 3.34 plus two at 3.33 gives 3.34 + 6.66 = 10.00, hence these prices in
            // this order.
            Assert.Equal(new[] { 3.34m, 3.33m }, positions.Select(p => p.Price));
            Assert.Equal(3, positions.Sum(p => p.Quantity));
            Assert.Equal(10.00m, positions.Sum(p => p.Total));
            // The VAT is divided between the two lines rather than repeated, so its parts still
            // add up to 1.67.
            Assert.Equal(1.67m, positions.Sum(p => p.Vat.Sum));
        }

        [Fact]
        public void PositionsThatNeedNoOrAllowNoSplitStayAsTheyAre()
        {
            var exact = new Position { Price = 2.50m, Quantity = 2, Total = 5.00m };
            // 7 × 1.5 = 10.50 is not 10.00, yet a fractional quantity is expected to pass through
            // unsplit.
            var fractional = new Position { Price = 7m, Quantity = 1.5m, Total = 10.00m };
            var check = new Check { Positions = new List<Position> { exact, fractional } };

            var positions = CheckFormatter.FormatPositions(check).Positions;

            // The result must compare equal to the originals, and the price checks below show the
            // source objects were not changed.
            Assert.Equal(new[] { exact, fractional }, positions);
            Assert.Equal(2.50m, exact.Price);
            Assert.Equal(7m, fractional.Price);
        }
    }
}
