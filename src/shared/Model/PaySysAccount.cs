namespace shared
{
    public class PaySysAccount
    {
    }
}
