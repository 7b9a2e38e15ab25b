namespace shared
{
    public class Balance
    {
    }
}
