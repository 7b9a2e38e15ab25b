namespace shared
{
    /// <summary>
    /// Which minimum profit of a course applies: the one for when the reserves move the way the
    /// course wants (directed), against it (backward), or the neutral one. The lower-case names are
    /// used by the course list, the capitalised ones by its column selector; paired names share a
    /// value.
    /// </summary>
    public enum CourseDirects
    {
        /// <summary>
        /// Not chosen: each course uses its own current direction.
        /// </summary>
        undefined = 0,
        MaxProfit = undefined,
        Neutral = 1,
        directed = 2,
        Forward = directed,
        backward = 3,
        Backward = backward
    }
}
