namespace shared
{
    public class User
    {
    }
}
