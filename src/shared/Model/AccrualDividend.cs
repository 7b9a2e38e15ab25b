namespace shared
{
    public class AccrualDividend
    {
    }
}
