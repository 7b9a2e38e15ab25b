namespace shared
{
    public class Review
    {
    }
}
