namespace shared
{
    public enum CurrencyIds
    {
    }
}
