namespace DorveLor.Core.Utilities
{
    /// <summary>
    /// Paging of the batched background downloads.
    /// </summary>
    public static class BackgroundDocSync
    {
        /// <summary>
        /// Rows per downloaded page; a count of 250 gives three pages.
        /// </summary>
        public const int BatchSize = 100;
    }
}
