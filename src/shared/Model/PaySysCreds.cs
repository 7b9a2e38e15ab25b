namespace shared
{
    public class PaySysCreds
    {
    }
}
