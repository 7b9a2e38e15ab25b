namespace shared.PFST
{
    /// <summary>
    /// One value offered in a column's filter list: the value, its display text and the
    /// assembly-qualified name of the value's type (the column deserializes a choice with it).
    /// </summary>
    public class FilterPair
    {
        public object Item1 { get; set; }
        public string Item2 { get; set; }
        public string ItemType { get; set; }

        public FilterPair() { }
        public FilterPair(object value, string text)
        {
            Item1 = value;
            Item2 = text;
            ItemType = value == null ? null : value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name;
        }
    }
}
