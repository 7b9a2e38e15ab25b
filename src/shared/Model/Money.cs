namespace shared
{
    public class Money
    {
    }
}
