namespace shared
{
    /// <summary>
    /// States of a transfer task, in the order a task goes through them.
    /// </summary>
    public enum TransferTaskStates
    {
        Unknown = 0,
        Draft,
        Created,
        Created_ts,
        Enqueued,
        Pending,
        Preprocessing,
        InReserve,
        InReserve_ts,
        ConfirmReServ,
        ConfirmReServ_ts,
        WaitConv,
        WaitConv_ts,
        lockedForSender,
        InProcess,
        InProcess_ts,
        InProcess_DR,
        InProcessInput,
        Completed,
        FinishedPositive,
        FinishedPositive_TS,
        FinishedIndifferent,
        FinishedIndifferent_TS,
        CancelRequest,
        CanceledBefore,
        CanceledAfterFail,
        CanceledBySystem
    }
}
