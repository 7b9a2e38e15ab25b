namespace shared
{
    /// <summary>
    /// Kind of an information page. The files name none of its members.
    /// </summary>
    public enum InfoPageTypes
    {
    }
}
