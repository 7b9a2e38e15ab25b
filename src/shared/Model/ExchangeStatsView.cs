namespace shared
{
    public class ExchangeStatsView
    {
    }
}
