namespace Indicadores.Utils
{
    /// <summary>
    /// Wraps an API answer as { data = ... }, the shape the sibling endpoints answer.
    /// </summary>
    public class l<T>
    {
        public T data { get; set; }

        public l(T data)
        {
            this.data = data;
        }
    }
}
