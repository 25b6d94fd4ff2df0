namespace RenriRix.Interfaces
{
    /// <summary>
    /// Hands out the portal's authentication tokens, a fresh one on each call.
    /// </summary>
    public interface ITokenProvider
    {
        string GetToken();
    }
}
