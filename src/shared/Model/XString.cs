namespace shared
{
    public static class XString
    {
    }
}
