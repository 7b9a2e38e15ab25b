namespace shared
{
    public class BalanceDelta
    {
    }
}
