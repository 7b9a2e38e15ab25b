namespace shared
{
    public class UserView
    {
    }
}
