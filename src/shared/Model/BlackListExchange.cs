namespace shared
{
    public class BlackListExchange
    {
    }
}
