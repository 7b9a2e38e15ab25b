namespace shared
{
    public class CardCheckInfo
    {
    }
}
