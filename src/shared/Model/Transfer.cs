namespace shared
{
    public class Transfer
    {
    }
}
