namespace shared
{
    public enum TransferStates
    {
    }
}
