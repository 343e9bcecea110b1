namespace Fenlavio.Entity
{
    /// <summary>
    /// Marks a request body of the AI service.
    /// </summary>
    public interface IRequestDto
    {
    }

    /// <summary>
    /// Marks an answer of the AI service.
    /// </summary>
    public interface IResponseBase
    {
    }

    /// <summary>
    /// Marks an answer that carries a T.
    /// </summary>
    public interface IResponse<T>
    {
    }
}
