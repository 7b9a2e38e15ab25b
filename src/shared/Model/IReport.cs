namespace shared
{
    /// <summary>
    /// What the API needs to generate a report: which report, and its parameters with the values
    /// the user set.
    /// </summary>
    public interface IReport
    {
        ReportType Type { get; set; }
        List<ReportParameter> Parameters { get; set; }
    }
}
