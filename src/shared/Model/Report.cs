namespace shared
{
    /// <summary>
    /// A report: as listed (name, description, parameters to fill) and, once generated, its
    /// columns and rows.
    /// </summary>
    public class Report : IReport
    {
        public ReportType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<ReportParameter> Parameters { get; set; }
        public List<ReportColumn> Cols { get; set; }
        public List<ReportRow> Rows { get; set; }
        /// <summary>
        /// Rows form collapsible groups (ReportRow.IsGroup, GroupID, GroupLevel).
        /// </summary>
        public bool Grouped { get; set; }
        /// <summary>
        /// Shown sideways: report rows as table columns, report columns as table rows.
        /// </summary>
        public bool Transponsed { get; set; }
    }

    /// <summary>
    /// Which report. Investment reports have their own page; the others share the generic one.
    /// </summary>
    public enum ReportType
    {
        invest,
        salaries,
        costs
    }

    public class ReportColumn
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string CssClass { get; set; }
        public ReportColumnType Type { get; set; }
    }

    /// <summary>
    /// How a column's cells are shown. The investment page spells the check box and link kinds
    /// Checkbox and Link; they are the same kinds as CHECK_BOX and LINK.
    /// </summary>
    public enum ReportColumnType
    {
        STRING,
        INT,
        FLOAT,
        CHECK_BOX,
        LINK,
        Sum,
        SumRatio,
        Percent,
        Checkbox = CHECK_BOX,
        Link = LINK
    }
}
