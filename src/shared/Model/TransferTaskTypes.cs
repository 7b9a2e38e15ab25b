namespace shared
{
    public enum TransferTaskTypes
    {
    }
}
