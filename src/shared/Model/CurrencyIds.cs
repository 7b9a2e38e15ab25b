namespace shared
{
    /// <summary>
    /// Currency identifiers. Zero is "no currency": a filter's "all" choice and an account whose
    /// currency is not chosen yet; the files spell it three ways. The other members are the
    /// currencies of the API stand-in's data: a select bound to this enum takes only named values.
    /// </summary>
    public enum CurrencyIds
    {
        None = 0,
        none = None,
        UNKNOWN = None,
        XDR = 1,
        USD = 2,
        EUR = 3,
        BTC = 4,
        RUB = 5
    }
}
