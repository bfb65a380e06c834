/*
 * Checks that CheckValidatorHelper.ValidateQuantity rejects a check with a zero-quantity position
 * by throwing KKMException with the ZeroQuantityError code.
 */
using System.Collections.Generic;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    public class CheckValidatorTests
    {
        [Fact]
        public void ZeroQuantityRejectsTheCheck()
        {
            // Only the second of two positions is zero, so one bad line is enough to reject the
            // whole check.
            var check = new Check { Positions = new List<Position> { new Position { Quantity = 1 }, new Position { Quantity = 0 } } };

            var e = Assert.Throws<KKMException>(() => CheckValidatorHelper.ValidateQuantity(check));
            Assert.Equal((int)KkmCustomError.ZeroQuantityError, e.ErrorCode);
        }
    }
}
