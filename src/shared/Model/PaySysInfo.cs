namespace shared
{
    public class PaySysInfo
    {
    }
}
