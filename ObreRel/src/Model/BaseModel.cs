namespace ObreRel
{
    /// <summary>
    /// A request body that carries a single value.
    /// </summary>
    public class BaseModel<T>
    {
        public T Value { get; set; }

        public BaseModel(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Outcome of a request as MRestService reports it.
    /// </summary>
    public enum REQUEST_STATUS
    {
        Success,
        Failed
    }
}
