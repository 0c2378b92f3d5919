namespace Repository.Models
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// </summary>
    public enum ValueType : byte
    {
        String = 0,
        Date = 1,
        DateTime = 2,
        Bool = 3,
        Int = 4,
        Double = 5,
        GuidT = 6
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is not a valid condition.
    /// </summary>
    public enum WhereExpressionType : byte
    {
        Contains = 1,
        Equals = 2,
        GreaterThanOrEqual = 3,
        LessThanOrEqual = 4,
        AndAlso = 5
    }

    /// <summary>
    /// How a filter joins the search; constants because callers also set the number directly
    /// (1 is And).
    /// </summary>
    public static class WhereFilterType
    {
        public const int And = 1;
        public new const int Equals = 2;
        public const int Contains = 3;
    }
}
