namespace shared
{
    public class ExchangeManage
    {
    }
}
