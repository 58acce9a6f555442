namespace Indicadores.Utils
{
    /// <summary>
    /// Wraps an API answer as { data = ... }, the shape the sibling endpoints answer.
    /// </summary>
    public class DataEnvelope<T>
    {
        public T data { get; set; }

        public DataEnvelope(T data)
        {
            this.data = data;
        }
    }
}
