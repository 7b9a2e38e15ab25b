namespace shared
{
    public class WorkShift
    {
    }
}
