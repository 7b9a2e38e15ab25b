namespace shared
{
    public class CurrencyPriceHistory
    {
    }
}
