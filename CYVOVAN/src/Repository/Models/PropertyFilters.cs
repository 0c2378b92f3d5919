namespace Repository.Models
{
    /// <summary>
    /// One filter of a server search (SearchParams.Filters).
    /// </summary>
    public class PropertyFilters
    {
        public string ColumnName { get; set; }
        public string FilterValue { get; set; }
        public int WhereFilterType { get; set; }
        public WhereExpressionType WhereExpressionType { get; set; }
        public ValueType ValueType { get; set; }
    }
}
