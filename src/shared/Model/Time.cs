namespace shared
{
    public static class Time
    {
    }
}
