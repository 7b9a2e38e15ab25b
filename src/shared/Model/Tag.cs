namespace shared
{
    public class Tag
    {
    }
}
