namespace shared
{
    public class ManagerSettings
    {
    }
}
