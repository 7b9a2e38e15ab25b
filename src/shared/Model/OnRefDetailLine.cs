namespace shared
{
    public class OnRefDetailLine
    {
    }
}
