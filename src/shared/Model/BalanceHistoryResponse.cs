namespace shared
{
    public class BalanceHistoryResponse
    {
    }
}
