namespace shared
{
    public class AccountLimitSetting
    {
    }
}
