namespace shared
{
    /// <summary>
    /// One step of a chain that values a currency: the rate of an outer course (or an own course)
    /// times Factor. Steps with the same Variant form one chain, in Order.
    /// </summary>
    public class CourseChain
    {
        public int ID { get; set; }
        public CurrencyIds CurrencyID { get; set; }
        public int Variant { get; set; }
        public int Order { get; set; }
        public int? OuterCourseID { get; set; }
        public OuterCourse OuterCourse { get; set; }
        public Course Course { get; set; }
        public decimal Factor { get; set; }
        public bool Active { get; set; }
    }
}
