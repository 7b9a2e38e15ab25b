namespace shared
{
    public class CostCalculationLine
    {
    }
}
