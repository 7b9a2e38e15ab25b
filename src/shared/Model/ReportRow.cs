namespace shared
{
    public class ReportRow
    {
    }
}
