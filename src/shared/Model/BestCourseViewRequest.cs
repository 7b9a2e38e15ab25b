namespace shared
{
    public class BestCourseViewRequest
    {
    }
}
