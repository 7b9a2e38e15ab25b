namespace shared.PFST
{
    public enum FilterTypes
    {
    }
}
