namespace shared
{
    public class OuterCourse
    {
    }
}
