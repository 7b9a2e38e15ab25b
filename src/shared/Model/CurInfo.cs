namespace shared
{
    public class CurInfo
    {
    }
}
