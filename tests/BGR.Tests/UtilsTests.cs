/*
 * Pins common.roundToInt to rounding halves toward positive infinity: 2.5 gives 3, but -2.5 gives
 * -2.
 */
using BGR.classes.utils;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// Rounding of slider values and layer sizes.
    /// </summary>
    public class UtilsTests
    {
        [Fact]
        public void RoundToIntRoundsHalfUp()
        {
            Assert.Equal(3, common.roundToInt(2.5));
            Assert.Equal(2, common.roundToInt(2.49));
            Assert.Equal(-2, common.roundToInt(-2.5));
            Assert.Equal(-3, common.roundToInt(-2.51));
            Assert.Equal(40, common.roundToInt(39.99999));
        }
    }
}
