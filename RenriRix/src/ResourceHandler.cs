using System.Globalization;
using RenriRix.Enums;

namespace RenriRix
{
    /// <summary>
    /// The two texts of a resource code: "Code_UI" in the current UI culture for the user,
    /// "Code_Log" in the neutral language for the log.
    /// </summary>
    public static class ResourceHandler
    {
        public static string GetTextResourceUI(ResourceCode code)
        {
            return Resources.ResourceManager.GetString(code + "_UI", CultureInfo.CurrentUICulture);
        }

        public static string GetTextResourceLog(ResourceCode code)
        {
            return Resources.ResourceManager.GetString(code + "_Log", CultureInfo.InvariantCulture);
        }
    }
}
