namespace RenriRix.Enums
{
    /// <summary>
    /// The portal's well-known addresses, each a key of the settings file's Urls.
    /// </summary>
    public enum DalneNexUrl
    {
        LandingPage,
        ProductAttachment,
        Token,
    }
}
