namespace shared
{
    public class CourseChainInfo
    {
    }
}
