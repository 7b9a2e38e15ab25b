namespace shared
{
    /// <summary>
    /// A page of a managed account's balance history: the account (Item1) and its balance
    /// movements (Item2).
    /// </summary>
    public class BalanceHistoryResponse
    {
        public PaySysManagedAccount Item1 { get; set; }
        public List<BalanceDelta> Item2 { get; set; }
    }
}
