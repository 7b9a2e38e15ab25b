namespace shared
{
    public class ViewActualOuterCourses
    {
    }
}
