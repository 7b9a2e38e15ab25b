namespace shared
{
    public class BlackList
    {
    }
}
