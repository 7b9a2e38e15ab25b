namespace shared
{
    public class Course
    {
    }
}
