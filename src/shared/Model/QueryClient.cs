namespace shared
{
    public class QueryClient
    {
    }
}
