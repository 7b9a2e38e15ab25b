using System;

namespace shared
{
    /// <summary>
    /// Change of a currency's reserve value over one time slot ending at TimeEnd.
    /// </summary>
    public class BestReserveHistoryLine
    {
        public DateTime TimeEnd { get; set; }
        public decimal ReservePriceChanges { get; set; }
    }
}
