/*
 * Represents a sum tied to a currency and gives it arithmetic, ordering, equality and text. Binary
 * + and - and every comparison go through other, which throws on two different known currencies
 * and otherwise lets a side without a currency take the known one. Unary minus, * and / keep the
 * operand's own currency. Equality and hashing use only Sum and CurrencyID, never the Currency
 * object.
 */
using System.Globalization;

namespace shared
{
    /// <summary>
    /// A sum in a currency. Sums of two currencies do not add or compare: that throws
    /// InvalidOperationException. A sum without a currency (CurrencyIds.None) takes the other's.
    /// </summary>
    public class Money : IComparable<Money>
    {
        public decimal Sum { get; set; }
        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }

        public Money() { }
        /// <summary>
        /// A null currency gives CurrencyIds.None, so the sum takes its currency from the other
        /// operand of a later addition or subtraction.
        /// </summary>
        public Money(decimal sum, Currency currency) : this(sum, currency?.ID ?? CurrencyIds.None, currency) { }
        public Money(decimal sum, CurrencyIds currencyId, Currency currency)
        {
            Sum = sum;
            CurrencyID = currencyId;
            Currency = currency;
        }

        /// <summary>
        /// For example, 5 with no currency plus 3 USD gives 8 USD, while 5 USD plus 3 EUR throws.
        /// The Currency object comes from the side with a known ID; if that side has none, a's
        /// object is used, then b's.
        /// </summary>
        static Money other(Money a, Money b, decimal sum)
        {
            if (a.CurrencyID != CurrencyIds.None && b.CurrencyID != CurrencyIds.None && a.CurrencyID != b.CurrencyID)
                throw new InvalidOperationException($"Money of {a.CurrencyID} and {b.CurrencyID} do not mix");
            var source = a.CurrencyID != CurrencyIds.None ? a : b;
            return new Money(sum, source.CurrencyID, source.Currency ?? a.Currency ?? b.Currency);
        }

        public static Money operator +(Money a, Money b) => other(a, b, a.Sum + b.Sum);
        public static Money operator -(Money a, Money b) => other(a, b, a.Sum - b.Sum);
        public static Money operator -(Money a) => new Money(-a.Sum, a.CurrencyID, a.Currency);
        public static Money operator *(Money a, decimal factor) => new Money(a.Sum * factor, a.CurrencyID, a.Currency);
        public static Money operator /(Money a, decimal divisor) => new Money(a.Sum / divisor, a.CurrencyID, a.Currency);

        public int CompareTo(Money b)
        {
            if (b == null)
                return 1;
            // This call is made only for its throw, which refuses to order sums in two different
            // known currencies; its result is discarded.
            other(this, b, 0);
            return Sum.CompareTo(b.Sum);
        }
        public static bool operator <(Money a, Money b) => a.CompareTo(b) < 0;
        public static bool operator >(Money a, Money b) => a.CompareTo(b) > 0;
        public static bool operator <=(Money a, Money b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Money a, Money b) => a.CompareTo(b) >= 0;

        /// <summary>
        /// Decimal equality ignores scale, so 1.0 USD equals 1.00 USD.
        /// </summary>
        public override bool Equals(object obj) => obj is Money b && CurrencyID == b.CurrencyID && Sum == b.Sum;
        public override int GetHashCode() => HashCode.Combine(Sum, CurrencyID);

        /// <summary>
        /// The sum rounded to the currency's payment decimals (2 without a currency), a dot as
        /// separator, then the currency's short name: "1234.50 USD".
        /// </summary>
        public override string ToString()
        {
            var text = Sum.ToString("F" + (Currency?.PayRoundDecimal ?? 2), CultureInfo.InvariantCulture);
            // With no Currency object, a known ID is printed by its enum name, and a sum with
            // CurrencyIds.None gets no suffix: 1234.5 prints as "1234.50".
            var name = Currency?.SmallName ?? (CurrencyID == CurrencyIds.None ? null : CurrencyID.ToString());
            return string.IsNullOrEmpty(name) ? text : text + " " + name;
        }
    }
}
