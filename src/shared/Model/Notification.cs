namespace shared
{
    public class Notification
    {
    }
}
