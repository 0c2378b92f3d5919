namespace Repository.Query
{
    public static class SQL
    {
        /// <summary>
        /// Names of the stored queries.
        /// </summary>
        public static class SP
        {
            public const string GetCategoryItems = "GetCategoryItems";
        }
    }
}
