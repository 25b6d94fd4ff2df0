namespace RenriRix.Enums
{
    /// <summary>
    /// Each code has a user text and a log text in the resources. The prefix gives the level:
    /// Info, Warning, Error or FatalError.
    /// </summary>
    public enum ResourceCode
    {
        ErrorDefault,
        ErrorInitializationFailed,
        ErrorUnknownFunction,
        FatalErrorEORuntime,
        InfoInsertProduct,
        InfoOpenDefaultBrowser,
        WarningCacheClearFailed,
        WarningDNS,
        WarningFailedToOpenDefaultWebBrowser,
        WarningLocalizationFailed,
        WarningNoInternet,
        WarningPageLoadFailed,
    }
}
