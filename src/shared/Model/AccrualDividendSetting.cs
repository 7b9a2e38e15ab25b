namespace shared
{
    public class AccrualDividendSetting
    {
    }
}
