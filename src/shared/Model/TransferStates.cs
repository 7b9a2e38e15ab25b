namespace shared
{
    /// <summary>
    /// States of a transfer. Any (zero) is "all states" in a filter and never a transfer's own
    /// state.
    /// </summary>
    public enum TransferStates
    {
        Any = 0,
        Unknown,
        Draft,
        Registered,
        Processing,
        Processed,
        Payed,
        PayedWithoutChecks,
        Success,
        Forwarding,
        ForwardingConfirmed,
        Cancel,
        Canceled,
        CanceledUponRequest,
        CanceledDuringCheck,
        CanceledAfterPayment,
        ManualCanceled,
        Error
    }
}
