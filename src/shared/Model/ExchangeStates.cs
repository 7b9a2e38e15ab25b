namespace shared
{
    public enum ExchangeStates
    {
    }
}
