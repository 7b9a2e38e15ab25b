namespace shared
{
    public class CurBalanceFlows
    {
    }
}
