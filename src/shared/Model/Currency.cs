namespace shared
{
    public class Currency
    {
    }
}
