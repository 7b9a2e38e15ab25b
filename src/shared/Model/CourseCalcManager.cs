namespace shared
{
    public class CourseCalcManager
    {
    }
}
