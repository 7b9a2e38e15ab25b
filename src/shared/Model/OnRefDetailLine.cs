namespace shared
{
    /// <summary>
    /// One referral's figures for a period of the investment report: visits through it (or
    /// exchanges created/completed through it), their sum and the visits for comparison.
    /// </summary>
    public class OnRefDetailLine
    {
        public string RefName { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Sum of the counted exchanges, in the base currency.
        /// </summary>
        public decimal Sum { get; set; }
        /// <summary>
        /// Visits through the referral in the same period.
        /// </summary>
        public int OnRefCount { get; set; }
    }
}
