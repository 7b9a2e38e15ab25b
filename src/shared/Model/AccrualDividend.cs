namespace shared
{
    /// <summary>
    /// An accrual made by a payout setting (Sets): a dividend, salary, referral payout or other
    /// expense, with the payout lines to its receivers.
    /// </summary>
    public class AccrualDividend
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public AccrualTypes Type { get; set; }
        /// <summary>
        /// Kind of the operation as a linked object (dividend, payment...).
        /// </summary>
        public ObjectLinkTypes TypeId { get; set; }
        public string State { get; set; }
        public string Description { get; set; }
        public Client Owner { get; set; }
        /// <summary>
        /// The payout setting that made the accrual.
        /// </summary>
        public AccrualDividendSetting Sets { get; set; }
        public decimal Sum { get; set; }
        public Currency Currency { get; set; }
        /// <summary>
        /// The accrual valued in the base currency.
        /// </summary>
        public decimal InSum { get; set; }
        /// <summary>
        /// Change of the owner's cost balance, in the base currency.
        /// </summary>
        public decimal BalanceChange { get; set; }
        public List<AccrualDividendLine> Lines { get; set; }
    }

    /// <summary>
    /// The part of an accrual paid to one receiver.
    /// </summary>
    public class AccrualDividendLine
    {
        public int ID { get; set; }
        public int ReceiverID { get; set; }
        public Client Receiver { get; set; }
        public decimal Sum { get; set; }
        public Currency Currency { get; set; }
    }

    /// <summary>
    /// Kind of payout. A dividend is valued by its InSum, other kinds by their Sum. Salaries have
    /// their own day page, referral payouts their own detail list; dividends and other expenses
    /// make up the other expenses.
    /// </summary>
    public enum AccrualTypes
    {
        Dividend,
        Salary,
        Referral,
        Expense
    }

    public static class XAccrualTypes
    {
        /// <summary>
        /// Display text of a payout kind.
        /// </summary>
        public static string ToText(this AccrualTypes type)
        {
            switch (type)
            {
                case AccrualTypes.Dividend:
                    return "Дивиденды";
                case AccrualTypes.Salary:
                    return "Зарплата";
                case AccrualTypes.Referral:
                    return "Реферальные выплаты";
                case AccrualTypes.Expense:
                    return "Прочие расходы";
                default:
                    return type.ToString();
            }
        }
    }
}
