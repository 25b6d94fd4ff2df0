namespace RenriRix.Enums
{
    /// <summary>
    /// How grave a reported message is; it sets the colour of the browser's info strip.
    /// </summary>
    public enum ErrorLevel
    {
        INFO,
        WARNING,
        ERROR,
        FATAL,
    }
}
