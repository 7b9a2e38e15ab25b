using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// One row of a generated report. In a grouped report a group row heads the rows under it and
    /// can be collapsed.
    /// </summary>
    public class ReportRow
    {
        public List<ReportCell> Cells { get; set; }
        public bool IsGroup { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Depth of a group row, from 1 for the top level.
        /// </summary>
        public int GroupLevel { get; set; }
        /// <summary>
        /// The group the row belongs to; 0 for a top-level row.
        /// </summary>
        public int GroupID { get; set; }
        /// <summary>
        /// The group row above this one (null at the top level).
        /// </summary>
        public ReportRow Group { get; set; }
        /// <summary>
        /// Whether a group row shows the rows under it.
        /// </summary>
        public bool Expanded { get; set; }
    }

    public class ReportCell
    {
        public string Text { get; set; }
        public string CssClass { get; set; }
        public ObjectLink Link { get; set; }
        /// <summary>
        /// The report column at this cell's index; set by the page after the report arrives.
        /// </summary>
        [JsonIgnore]
        public ReportColumn Column { get; set; }
    }
}
