namespace shared
{
    /// <summary>
    /// Kind of inventory revaluation: Buy revalues currencies at their current price, Sell only
    /// those whose price fell.
    /// </summary>
    public enum CostCalculationTypes
    {
        Buy,
        Sell
    }
}
