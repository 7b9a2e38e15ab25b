namespace shared.PFST
{
    /// <summary>
    /// Sort direction of a table column. The files spell each direction several ways; the
    /// spellings of one direction share its number.
    /// </summary>
    public enum OrderDirection
    {
        NONE = 0,
        None = NONE,
        ASC = 1,
        Asc = ASC,
        DESC = 2,
        Desc = DESC,
        Descending = DESC
    }
}
