namespace shared
{
    public class BestReserveHistoryLine
    {
    }
}
