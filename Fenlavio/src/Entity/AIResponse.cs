/*
 * Generic response envelope: State and Message plus a typed result payload.
 */
using POS.Data.Response;

namespace Fenlavio.Entity
{
    public class AIResponse<T> : AIResponseBase, IResponse<T>
    {
        public T result { get; set; }
    }
}
