namespace shared
{
    /// <summary>
    /// Kinds of transfer task. Types between AgentAccountUp (10) and PaySysCashIn (20) are the
    /// incoming ones, between PaySysCashIn and PaySysSpecial (30) the outgoing ones; TaskInfo lets
    /// only those inner types be edited (strict comparisons).
    /// </summary>
    public enum TransferTaskTypes
    {
        Authorization = 1,
        AgentAccountUp = 10,
        Nominal = 11,
        Single = 12,
        Multi = 13,
        InManual = 14,
        InRefund = 15,
        PaySysCashIn = 20,
        OutManual = 21,
        PaySysSpecial = 30
    }
}
