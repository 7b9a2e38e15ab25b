namespace shared
{
    public class ObjectLink
    {
    }
}
