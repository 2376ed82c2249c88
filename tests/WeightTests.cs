/*
 * Checks how Weight prints grams and tenths of an ounce, converts between them with truncation,
 * and compares across units.
 */
namespace ZENLEVIO.Tests
{
    using Xunit;
    using ZENLEVIO.PhoenixClient.Scales.ExcelScale;
    using ZENLEVIO.PhoenixClient.Scales.Interfaces;

    public class WeightTests
    {
        private static Weight Of(long value, EWeightUnits unit)
        {
            Weight weight = new Weight();
            weight.Value = value;
            weight.Unit = unit;
            return weight;
        }

        [Fact]
        public void PrintsGramsAndPoundsWithOunces()
        {
            Assert.Equal("125 g", Of(125, EWeightUnits.Unit_Gram).ToString());
            // 250 tenths is 25 oz, printed as 1 lb (16 oz) and 9 oz; 95 tenths keeps its fraction
            // as 9.5 oz.
            Assert.Equal("1 lb 9 oz", Of(250, EWeightUnits.Unit_Tenth_Ounce).ToString());
            Assert.Equal("0 lb 9.5 oz", Of(95, EWeightUnits.Unit_Tenth_Ounce).ToString());
        }

        [Fact]
        public void ConvertsBetweenGramsAndTenthsOfAnOunceTruncating()
        {
            // 1000 g is about 35.27 oz, truncated to 352 tenths; 35.2 oz back is about 997.9 g,
            // truncated to 997.
            Assert.Equal(352, Of(1000, EWeightUnits.Unit_Gram).GetWeight(EWeightUnits.Unit_Tenth_Ounce).Value);
            Assert.Equal(997, Of(352, EWeightUnits.Unit_Tenth_Ounce).GetWeight(EWeightUnits.Unit_Gram).Value);
            Assert.Equal(EWeightUnits.Unit_Gram, Of(352, EWeightUnits.Unit_Tenth_Ounce).GetWeight(EWeightUnits.Unit_Gram).Unit);
        }

        [Fact]
        public void ComparesAcrossUnitsInGrams()
        {
            Weight pound = Of(160, EWeightUnits.Unit_Tenth_Ounce);

            // 160 tenths is one pound, about 453.6 g, truncated to 453 g, so == holds while Equals
            // is expected to report false.
            Assert.True(pound == Of(453, EWeightUnits.Unit_Gram));
            Assert.False(pound.Equals(Of(453, EWeightUnits.Unit_Gram)));
            Assert.True(pound < Of(454, EWeightUnits.Unit_Gram));
            Assert.True(pound >= Of(453, EWeightUnits.Unit_Gram));
            // 11200 tenths is 70 lb, about 31751.5 g, truncated to 31751, the boundary between
            // these two cases.
            Assert.True(Of(31751, EWeightUnits.Unit_Gram) <= Of(11200, EWeightUnits.Unit_Tenth_Ounce));
            Assert.False(Of(31752, EWeightUnits.Unit_Gram) <= Of(11200, EWeightUnits.Unit_Tenth_Ounce));
        }
    }
}
