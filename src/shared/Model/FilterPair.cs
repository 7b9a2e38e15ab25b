namespace shared.PFST
{
    public class FilterPair
    {
    }
}
