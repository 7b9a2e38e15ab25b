namespace shared.PFST
{
    /// <summary>
    /// One page of a list as a list endpoint answers: its rows, the settings it was made with,
    /// the number of pages and rows, and the values offered in the columns' filter lists.
    /// </summary>
    public class PFSTTable<T>
    {
        public List<T> Rows { get; set; }
        public PFSTSettings Settings { get; set; }
        public int Pages { get; set; }
        /// <summary>Rows matching the filters, over all pages.</summary>
        public int Total { get; set; }
        /// <summary>Distinct values of each selection column, by column FullName.</summary>
        public Dictionary<string, List<FilterPair>> FilterValues { get; set; }
    }
}
