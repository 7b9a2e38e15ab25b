namespace shared
{
    public class AccrualDividendSettingLine
    {
    }
}
