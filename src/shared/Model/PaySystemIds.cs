namespace shared
{
    /// <summary>
    /// Payment system identifiers. Any (zero) is "no payment system" (a filter's "all"
    /// choice); other systems are numbered by the service's data. A select bound to this enum
    /// (ColumnPaySys) takes only named values, so the systems the data holds are named here.
    /// </summary>
    public enum PaySystemIds
    {
        Any = 0,
        /// <summary>The client's balance inside the service.</summary>
        Balance = 1,
        /// <summary>The service's own internal currencies.</summary>
        Internal = 2,
        Card = 10,
        Bitcoin = 11,
        SEPA = 12
    }
}
