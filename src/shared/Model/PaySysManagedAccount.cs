namespace shared
{
    public class PaySysManagedAccount
    {
    }
}
