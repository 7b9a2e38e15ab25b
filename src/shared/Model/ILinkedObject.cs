namespace shared
{
    public interface ILinkedObject
    {
    }
}
