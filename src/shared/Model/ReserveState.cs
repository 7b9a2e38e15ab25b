namespace shared
{
    public enum ReserveState
    {
    }
}
