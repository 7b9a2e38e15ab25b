namespace shared
{
    public class InfoPage
    {
    }
}
