namespace shared
{
    public class CourseRing
    {
    }
}
