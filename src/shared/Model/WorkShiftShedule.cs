namespace shared
{
    public class WorkShiftShedule
    {
    }
}
