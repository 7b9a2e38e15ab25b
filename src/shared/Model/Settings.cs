namespace shared
{
    public class Settings
    {
    }
}
