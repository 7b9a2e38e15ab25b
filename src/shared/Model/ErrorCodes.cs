namespace templates
{
    /// <summary>
    /// Result codes of failures the client makes itself.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// An exception in the application; the code HttpApiClient and Result(Exception) give it.
        /// </summary>
        public const int Application = -5000;
    }
}
