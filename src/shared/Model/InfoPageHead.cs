namespace shared
{
    public class InfoPageHead
    {
    }
}
