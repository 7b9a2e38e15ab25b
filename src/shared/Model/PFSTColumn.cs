namespace shared.PFST
{
    /// <summary>
    /// A table column as posted to a list endpoint: the row property it shows, its ordering and
    /// its filter.
    /// </summary>
    public class PFSTColumn
    {
        /// <summary>Optional path prefix; FullName joins it with Name.</summary>
        public string Area { get; set; }
        /// <summary>Property path on the row type, dotted for nested values ("Source.Record").</summary>
        public string Name { get; set; }
        public string Header { get; set; }
        public bool Filtering { get; set; }
        public bool Ordering { get; set; }
        /// <summary>Property of the column's value to order by, e.g. "Name" of a PaySystem column.</summary>
        public string OrderField { get; set; }
        public OrderDirection Direction { get; set; }
        public PFSTFilter Filter { get; set; }

        public string FullName => string.IsNullOrEmpty(Area) ? Name : Area + "." + Name;
        /// <summary>Path the rows are ordered by: FullName, then OrderField when given.</summary>
        public string OrderPath => string.IsNullOrEmpty(OrderField) ? FullName : FullName + "." + OrderField;
    }

    /// <summary>
    /// A column's filter: its kind and the selected values. ColumnLink names the row property
    /// compared instead of the column's own value (e.g. "PaySystemID" for a PaySystem column);
    /// FieldValue and FieldName name the value's properties that give an offered value and its text.
    /// </summary>
    public class PFSTFilter
    {
        public FilterTypes Type { get; set; }
        public string ColumnLink { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public List<object> Selected { get; set; }
    }
}
