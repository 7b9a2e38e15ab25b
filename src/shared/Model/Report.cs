namespace shared
{
    public class Report
    {
    }
}
