
/*
 * Holds a total count together with a batch size.
 */
namespace DorveLor.Bootstrap
{
    public class JsonBatchingCount
    {
        public int Total { get; set; }
        public int BatchSize { get; set; }
    }
}
