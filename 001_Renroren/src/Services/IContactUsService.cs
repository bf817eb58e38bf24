namespace Renroren.Services
{
    /// <summary>
    /// Contact-us service; it has no calls yet.
    /// </summary>
    public interface IContactUsService
    {
    }
}
