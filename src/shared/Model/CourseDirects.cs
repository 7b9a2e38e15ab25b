namespace shared
{
    public enum CourseDirects
    {
    }
}
