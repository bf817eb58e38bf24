namespace Renroren.Managers
{
    /// <summary>
    /// Contact-us queries. The manager has no operations yet (nothing in the app sends a query).
    /// </summary>
    public interface IContactUsManager
    {
    }
}
