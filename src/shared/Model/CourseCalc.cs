namespace shared
{
    public class CourseCalc
    {
    }
}
