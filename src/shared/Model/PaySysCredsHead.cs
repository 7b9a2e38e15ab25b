namespace shared
{
    public class PaySysCredsHead
    {
    }
}
