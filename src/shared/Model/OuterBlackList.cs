namespace shared
{
    public class OuterBlackList
    {
    }
}
