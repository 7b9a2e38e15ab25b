namespace shared
{
    public enum CredTypes
    {
    }
}
