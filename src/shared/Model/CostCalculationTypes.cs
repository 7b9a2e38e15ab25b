namespace shared
{
    public enum CostCalculationTypes
    {
    }
}
