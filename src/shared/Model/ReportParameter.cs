namespace shared
{
    public class ReportParameter
    {
    }
}
