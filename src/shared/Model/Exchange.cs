namespace shared
{
    public class Exchange
    {
    }
}
