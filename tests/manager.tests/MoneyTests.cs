/*
 * Checks the Money value type: arithmetic and ordering within one currency, an exception when two
 * currencies meet, and text and HTML output that use the currency's PayRoundDecimal and SmallName.
 */
using System.Text.RegularExpressions;
using shared;

namespace manager.tests
{
    public class MoneyTests
    {
        /// <summary>
        /// Two currencies with different decimals, 2 for USD and 8 for BTC, so the formatting width
        /// can be told apart.
        /// </summary>
        static readonly Currency usd = new Currency { ID = (CurrencyIds)1, SmallName = "USD", PayRoundDecimal = 2 };
        static readonly Currency btc = new Currency { ID = (CurrencyIds)2, SmallName = "BTC", PayRoundDecimal = 8 };

        [Fact]
        public void ArithmeticKeepsTheCurrency()
        {
            // 10.5 + 2 - 0.5 = 12, then -(12 × 2) = -24 and 12 / 4 = 3, each still in USD.
            var sum = new Money(10.5m, usd) + new Money(2m, usd) - new Money(0.5m, usd);
            Assert.Equal(new Money(12m, usd), sum);
            Assert.Equal(new Money(-24m, usd), -(sum * 2m));
            Assert.Equal(new Money(3m, usd), sum / 4m);
            // A sum without a currency takes the other's.
            Assert.Equal(usd, (new Money(1m, null) + new Money(1m, usd)).Currency);
        }

        [Fact]
        public void DifferentCurrenciesDoNotMix()
        {
            Assert.Throws<InvalidOperationException>(() => new Money(1m, usd) + new Money(1m, btc));
            // Comparison throws across currencies too, not only arithmetic.
            Assert.Throws<InvalidOperationException>(() => new Money(1m, usd) < new Money(2m, btc));
        }

        [Fact]
        public void ComparesBySum()
        {
            Assert.True(new Money(1m, usd) < new Money(2m, usd));
            Assert.True(new Money(2m, usd) >= new Money(2m, usd));
            // OrderBy can sort Money directly because it compares by sum.
            Assert.Equal(new[] { 1m, 2m, 3m }, new[] { new Money(3m, usd), new Money(1m, usd), new Money(2m, usd) }.OrderBy(m => m).Select(m => m.Sum));
        }

        [Fact]
        public void FormatsWithTheCurrencyDecimalsAndName()
        {
            Assert.Equal("1234.50 USD", new Money(1234.5m, usd).ToString());
            // 8 decimals pad 0.000123 to 0.00012300; without a currency two decimals and no name
            // are shown, so 3.14159 gives 3.14.
            Assert.Equal("0.00012300 BTC", new Money(0.000123m, btc).ToString());
            Assert.Equal("3.14", new Money(3.14159m, null).ToString());
        }

        [Fact]
        public void HtmlGroupsTheDigitsByThree()
        {
            // Tags are stripped so only the visible text is compared.
            static string text(decimal sum) => Regex.Replace(MoneyHtml.Html(new Money(sum, usd)).Value, "<[^>]+>", "");
            Assert.Equal("-25.00 USD", text(-25m));
            Assert.Equal("-120.00 USD", text(-120m));
            // Digits are grouped by three with a space, and the minus stays in front of the first
            // group; -120 has three digits and so no separator.
            Assert.Equal("-1 000.00 USD", text(-1000m));
            Assert.Equal("-120 000.00 USD", text(-120000m));
            Assert.Equal("1 234 567.00 USD", text(1234567m));
        }
    }
}
