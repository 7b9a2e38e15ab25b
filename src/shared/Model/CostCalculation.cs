namespace shared
{
    public class CostCalculation
    {
    }
}
