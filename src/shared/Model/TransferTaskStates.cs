namespace shared
{
    public enum TransferTaskStates
    {
    }
}
