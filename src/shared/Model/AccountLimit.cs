namespace shared
{
    public class AccountLimit
    {
    }
}
