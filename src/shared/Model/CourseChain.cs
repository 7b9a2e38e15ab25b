namespace shared
{
    public class CourseChain
    {
    }
}
