namespace shared
{
    public class CostBalance
    {
    }
}
