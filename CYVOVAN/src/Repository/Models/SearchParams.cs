using System.Collections.Generic;

namespace Repository.Models
{
    /// <summary>
    /// Paged server search: StartCount rows skipped, PageSize rows returned.
    /// </summary>
    public class SearchParams
    {
        public int StartCount { get; set; }
        public int PageSize { get; set; }
        public List<string> SelectedColumns { get; set; }
        public List<PropertyFilters> Filters { get; set; }
        public PropertySort Sort { get; set; }
    }
}
