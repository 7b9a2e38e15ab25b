namespace shared.PFST
{
    public enum OrderDirection
    {
    }
}
