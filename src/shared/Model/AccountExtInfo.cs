namespace shared
{
    public class AccountExtInfo
    {
    }
}
