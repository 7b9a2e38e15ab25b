/*
 * Time spans numbered 0 to 5, shortest (Minute) to longest (Year).
 */
namespace templates
{
    public enum TimePeriods
    {
        Minute = 0,
        Hour = 1,
        Day = 2,
        Week = 3,
        Month = 4,
        Year = 5
    }
}
