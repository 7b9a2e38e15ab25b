namespace shared
{
    public enum TimePeriods
    {
    }
}
