namespace shared
{
    /// <summary>
    /// One parameter of a report: whether it is used (Setted) and its value in the field for its
    /// Type.
    /// </summary>
    public class ReportParameter
    {
        public int Order { get; set; }
        public string Title { get; set; }
        public ReportParameterType Type { get; set; }
        public bool Setted { get; set; }
        public string StringValue { get; set; }
        /// <summary>
        /// Value of an Int parameter, and the chosen option's Id of a Select parameter.
        /// </summary>
        public int IntValue { get; set; }
        public decimal DecimalValue { get; set; }
        public bool BoolValue { get; set; }
        /// <summary>
        /// Value of a Time or Date parameter.
        /// </summary>
        public DateTime TimeValueEdit { get; set; }
        /// <summary>
        /// Options of a Select parameter.
        /// </summary>
        public List<ReportSelectItem> SelectList { get; set; }
    }

    public enum ReportParameterType
    {
        String,
        Int,
        Decimal,
        Bool,
        Time,
        Date,
        Select
    }

    public class ReportSelectItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
