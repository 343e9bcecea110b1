namespace POS.Data.Response
{
    /// <summary>
    /// Marks an answer of the cloud or AI services.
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

    /// <summary>
    /// Marks an answer that carries data.
    /// </summary>
    public interface IData
    {
    }
}
