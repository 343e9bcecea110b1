namespace POS.Data
{
    /// <summary>
    /// Marks a request body sent to the cloud or AI services.
    /// </summary>
    public interface IRequestDto
    {
    }
}
