namespace shared
{
    public class Role
    {
    }
}
