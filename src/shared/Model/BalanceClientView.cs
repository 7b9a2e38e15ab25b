namespace shared
{
    public class BalanceClientView
    {
    }
}
