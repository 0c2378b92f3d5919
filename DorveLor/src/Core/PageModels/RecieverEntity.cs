namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// A list entry that carries one value.
    /// </summary>
    public class RecieverEntity<T>
    {
        public RecieverEntity(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
