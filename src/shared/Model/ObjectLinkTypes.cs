namespace shared
{
    /// <summary>
    /// Kinds of objects a link can point at. The number goes in URLs (/link/{type}/{id},
    /// api/support/link/{type}/{id}), so members keep their numbers.
    /// </summary>
    public enum ObjectLinkTypes
    {
        None = 0,
        Account = 1,
        Client = 2,
        Course = 3,
        Transfer = 4,
        Exchange = 5,
        Task = 6,
        BalanceAdjustment = 7,
        Comment = 8,
        Manual = 9,
        Cost = 10,
        Dividend = 11,
        Payment = 12,
        ProfitСalculation = 13
    }
}
