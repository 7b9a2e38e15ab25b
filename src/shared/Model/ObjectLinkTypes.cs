namespace shared
{
    public enum ObjectLinkTypes
    {
    }
}
