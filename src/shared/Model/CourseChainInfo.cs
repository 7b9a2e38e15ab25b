using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// A currency's price and the chains it is calculated by.
    /// </summary>
    public class CourseChainInfo
    {
        public CurPrice CurPrice { get; set; }
        public List<CourseChain> Lines { get; set; }
    }

    /// <summary>
    /// A currency with its price.
    /// </summary>
    public class CurPrice
    {
        public Currency Currency { get; set; }
        public Money PriceMoney { get; set; }
    }
}
