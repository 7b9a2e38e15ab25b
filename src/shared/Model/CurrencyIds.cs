namespace shared
{
    /// <summary>
    /// Currency identifiers. Zero is "no currency": a filter's "all" choice and an account whose
    /// currency is not chosen yet; the files spell it three ways. Currencies themselves are
    /// numbered by the service's data.
    /// </summary>
    public enum CurrencyIds
    {
        None = 0,
        none = None,
        UNKNOWN = None
    }
}
