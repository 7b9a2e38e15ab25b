namespace shared
{
    public class TagObject
    {
    }
}
