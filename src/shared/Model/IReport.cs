namespace shared
{
    public interface IReport
    {
    }
}
