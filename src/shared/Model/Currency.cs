using System;
using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// A currency of a payment system with its limits, reserve levels and pricing settings.
    /// </summary>
    public class Currency
    {
        public CurrencyIds ID { get; set; }
        public string Name { get; set; }
        public string SmallName { get; set; }
        public string LongName { get; set; }
        public string AdminName { get; set; }
        public CurrencyTypes Type { get; set; }

        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }

        public CurrencyIds? BaseCurrencyID { get; set; }
        public Currency BaseCurrency { get; set; }
        public Currency FiatAnalog { get; set; }
        public CurrencyIds? FeeCurrencyID { get; set; }
        public Currency FeeCurrency { get; set; }

        /// <summary>
        /// Decimal places used in payments.
        /// </summary>
        public int PayRoundDecimal { get; set; }
        /// <summary>
        /// Decimal places used in rate calculations.
        /// </summary>
        public byte RoundDecimal { get; set; }

        public bool InActive { get; set; }
        public bool OutActive { get; set; }
        public int SortOrder { get; set; }

        public decimal MinSumTransfer { get; set; }
        public decimal MinSumTransferOut { get; set; }
        public decimal MaxExchangeSum { get; set; }
        public decimal MaxExchangeSumOut { get; set; }
        public decimal MinOneTransferSum { get; set; }
        public decimal MinOneTransferSumOut { get; set; }
        public decimal MaxOneTransferSum { get; set; }
        public decimal MaxOneTransferSumOut { get; set; }

        public decimal MinBalance { get; set; }
        public decimal TargetBalance { get; set; }
        public decimal MaxBalance { get; set; }
        public decimal OverBalance { get; set; }
        public double ConcurentBalance { get; set; }
        public decimal ReserveCorrection { get; set; }
        public int RatingRound { get; set; }

        public decimal ShiftProfitReceive { get; set; }
        public decimal ShiftProfitSend { get; set; }
        public decimal ShiftBuyPrice { get; set; }
        public decimal ClientBase { get; set; }
        public bool AvgFeeAutoCalculating { get; set; }
        public decimal AvgFeeAutoCalcFactor { get; set; }
        public decimal AvgInpayCommission { get; set; }
        public decimal AvgCommission { get; set; }
        public decimal AccountAuthSum { get; set; }
        /// <summary>
        /// Period of the average rate used to value the currency, in seconds.
        /// </summary>
        public int AvgDeep { get; set; }

        /// <summary>
        /// Reserve direction: one of the BalanceDirect values (100 collect, 0 normal, -100 release).
        /// </summary>
        public int BalanceDirect { get; set; }
        public DateTime LastDirectToggle { get; set; }
        public bool DirectAutoToggle { get; set; }
        public DirectAutoToggleTypes DirectAutoToggleType { get; set; }
        /// <summary>
        /// Reason code of the last direction toggle; the currency list colours positive, zero and
        /// negative codes apart.
        /// </summary>
        public int ReasonDirectToggle { get; set; }

        /// <summary>
        /// Extra account fields a new account of this currency starts with.
        /// </summary>
        public List<AccountExtInfo> AccountExtInfoTemplate { get; set; } = new List<AccountExtInfo>();
    }

    /// <summary>
    /// Values of Currency.BalanceDirect.
    /// </summary>
    public static class BalanceDirect
    {
        /// <summary>
        /// Release (drain) the reserve.
        /// </summary>
        public const int backward = -100;
        public const int normal = 0;
        /// <summary>
        /// Collect (fill) the reserve.
        /// </summary>
        public const int directed = 100;
    }

    public enum DirectAutoToggleTypes
    {
        ByReserve = 0,
        ReserveToCross = 1,
        CrossToReserve = 2
    }

    public enum CurrencyTypes
    {
        Fiat = 0,
        Crypto = 1
    }
}
