namespace shared
{
    public class TransferTask
    {
    }
}
