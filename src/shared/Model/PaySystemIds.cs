namespace shared
{
    public enum PaySystemIds
    {
    }
}
