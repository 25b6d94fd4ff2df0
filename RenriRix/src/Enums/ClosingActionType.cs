namespace RenriRix.Enums
{
    /// <summary>
    /// What closing the browser window does. HIDE is the default value, so the one shared window
    /// is only hidden and can be shown again.
    /// </summary>
    public enum ClosingActionType
    {
        HIDE = 0,
        ClOSE,
    }
}
