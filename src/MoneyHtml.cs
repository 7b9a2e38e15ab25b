/*
 * Renders a Money value as HTML: the number is split into digit groups, each wrapped in its own
 * CSS-classed span. The whole thing is wrapped in a sign-dependent span and optionally followed by
 * the currency's short name. The number of decimal places comes from the currency and the
 * requested format.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class MoneyHtml
    {
        /// <summary>
        /// Group 1 is an optional minus sign. Groups 2, 3 and 4 are the integer digits above a
        /// million, the thousands, and the last one to three digits. Groups 5, 6 and 7 are up to
        /// four, then four more, then the remaining fractional digits. For "1234567.89" this gives
        /// 1, 234, 567 and 89. At least one non-digit must follow the integer part.
        /// </summary>
        public static readonly Regex regex = new Regex(@"(\-)?(\d{0,9}(?=\d{6}\D))?(\d{0,3}(?=\d{3}\D))?(\d{1,3}(?=\D))\D((?<=\D)\d{1,4})?((?<=\D\d{4})\d{1,4})?((?<=\D\d{8})\d*)?");

        public static MarkupString Html(this Money sum, MoneyFormatVariants format = MoneyFormatVariants.Pay, bool showCur = true)
        {
            byte round;
            if (sum.Currency != null)
                switch (format)
                {
                    case MoneyFormatVariants.Calculation:
                        round = sum.Currency.RoundDecimal;
                        break;
                    case MoneyFormatVariants.Pay:
                        // Every format other than Calculation uses PayRoundDecimal; a null
                        // currency falls back to two decimals.
                        round = (byte)sum.Currency.PayRoundDecimal;
                        break;
                    default:
                        round = (byte)sum.Currency.PayRoundDecimal;
                        break;
                }
            else
                round = 2;

            // With zero decimals a trailing "." is appended, so the regex still finds the
            // non-digit it needs after the integer part. For example, 5 becomes "5.", and no
            // fractional span is produced.
            var txt = sum.Sum.ToString("F" + round.ToString()) + (round==0 ? "." : "");

            var match = regex.Matches(txt);
            string inner;
            // When nothing matches, the formatted text is used as-is with no digit spans.
            if (match.Count == 0)
                inner = txt;
            else
                inner =
                    (match[0].Groups[2].Length > 0 ? "<span class='millions'>" + match[0].Groups[2].Value + "</span> " : "")
                    + (match[0].Groups[3].Length > 0 ? "<span class='thousands'>" + match[0].Groups[3].Value + "</span> " : "")
                    + (match[0].Groups[4].Success ? "<span class='ones'>" + match[0].Groups[4].Value + "</span>" : "")
                    + (match[0].Groups[5].Success ? "<span class='fractional-ones'>." + match[0].Groups[5].Value + "</span>" : "")
                    + (match[0].Groups[6].Success ? " <span class='fractional-thousands'>" + match[0].Groups[6].Value + "</span>" : "")
                    + (match[0].Groups[7].Success ? " <span class='fractional-millions'>" + match[0].Groups[7].Value + "</span>" : "");
            // The sign is taken from the value itself, not from regex group 1, and the fractional
            // span always prints "." as the separator.
            return new MarkupString((sum.Sum < decimal.Zero ? "<span class='money-negative'>-" : "<span class='money'>")
                + inner
                + (sum.Currency == null || !showCur ? "" : "<span class='currency'> " + sum.Currency.SmallName + "</span>")
                + "</span>");
        }
    }
}
