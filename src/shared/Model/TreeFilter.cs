using shared.PFST;

namespace QueryDesignerCore
{
    /// <summary>How a tree node joins its operands.</summary>
    public enum TreeFilterType
    {
        And
    }

    /// <summary>How a leaf compares the row's field with its value.</summary>
    public enum WhereFilterType
    {
        Equal,
        Eq = Equal
    }

    /// <summary>
    /// A filter that a page fixes for a list (e.g. "ClientID equals 5"), posted in
    /// PFSTSettings.TreeFilter. A node with Operands joins them by OperatorType; a node without
    /// compares the row's Field (a dotted property path) with Value.
    /// </summary>
    public class TreeFilter
    {
        public TreeFilterType OperatorType { get; set; }
        public List<TreeFilter> Operands { get; set; }
        public string Field { get; set; }
        public WhereFilterType FilterType { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// True when the row passes this filter. A field the row type lacks throws
        /// ArgumentException.
        /// </summary>
        public bool Match(object row)
        {
            if (Operands != null && Operands.Count > 0)
                return Operands.All(o => o.Match(row));
            if (string.IsNullOrEmpty(Field))
                return true;
            var path = RowPath.Get(row.GetType(), Field);
            var value = RowPath.Read(row, path);
            var wanted = RowPath.Convert(Value, path.Last().PropertyType);
            return Equals(value, wanted);
        }
    }
}
