namespace shared
{
    /// <summary>
    /// Where a reserve stands against the currency's levels (MinBalance, TargetBalance,
    /// MaxBalance, OverBalance). Each level has two names: the State* names used for labels and
    /// the short names used when colouring the level inputs.
    /// </summary>
    public enum ReserveState
    {
        /// <summary>
        /// Below MinBalance.
        /// </summary>
        StateCriticalLow = 0,
        /// <summary>
        /// Between MinBalance and TargetBalance.
        /// </summary>
        StateLow = 1,
        /// <summary>
        /// Between TargetBalance and MaxBalance.
        /// </summary>
        StateEnough = 2,
        /// <summary>
        /// Between MaxBalance and OverBalance.
        /// </summary>
        StateMany = 3,
        /// <summary>
        /// Above OverBalance.
        /// </summary>
        StateOver = 4,

        BelowMin = StateCriticalLow,
        Low = StateLow,
        Normal = StateEnough,
        High = StateMany,
        Over = StateOver
    }
}
