namespace shared
{
    public class Logging
    {
    }
}
