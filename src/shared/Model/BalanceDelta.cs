using System;

namespace shared
{
    /// <summary>
    /// A change of a managed account's balances, with the values after it and the transfer task
    /// that caused it.
    /// </summary>
    public class BalanceDelta
    {
        public DateTime Stamp { get; set; }
        public decimal OperativeValue { get; set; }
        public decimal? OperativeDelta { get; set; }
        public decimal BlockedValue { get; set; }
        public decimal? BlockedDelta { get; set; }
        public decimal? ReadedValue { get; set; }
        public decimal? ReadedDelta { get; set; }
        public int? TransferTaskID { get; set; }
        public TransferTask TransferTask { get; set; }
    }
}
