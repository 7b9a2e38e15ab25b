namespace shared
{
    public class ExchangeProfit
    {
    }
}
