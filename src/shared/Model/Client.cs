namespace shared
{
    public class Client
    {
    }
}
