namespace shared
{
    /// <summary>
    /// A rate published by an outside source for a pair of currencies.
    /// </summary>
    public class OuterCourse
    {
        public int ID { get; set; }
        public Currency From { get; set; }
        public CurrencyIds ToID { get; set; }
        public Currency To { get; set; }
        public OuterCourseDomain Domain { get; set; }
    }
}
