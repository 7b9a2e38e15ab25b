namespace shared
{
    public enum InfoPageTypes
    {
    }
}
