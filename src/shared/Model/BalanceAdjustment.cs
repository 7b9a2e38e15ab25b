namespace shared
{
    public class BalanceAdjustment
    {
    }
}
