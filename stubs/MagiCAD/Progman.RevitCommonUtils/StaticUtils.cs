// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): small helpers.
namespace Progman.RevitCommonUtils
{
    public static class StaticUtils
    {
        /// <summary>
        /// Characters that a file name or a Revit family name may not hold.
        /// </summary>
        private const string IllegalRfaCharacters = "\\/:*?\"<>|{}[];`~";

        public static void RemoveIllegalRfaCharacters(ref string name)
        {
            foreach (char c in IllegalRfaCharacters)
            {
                name = name.Replace(c.ToString(), string.Empty);
            }
        }
    }
}
