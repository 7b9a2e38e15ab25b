namespace shared
{
    public class BestCourseView
    {
    }
}
