namespace shared
{
    public class WorkShiftGroup
    {
    }
}
