namespace Renroren.Models.Authentication
{
    /// <summary>
    /// Answer of an unused call; no caller reads its fields.
    /// </summary>
    public class ForgotDetailsResponse
    {
    }
}
