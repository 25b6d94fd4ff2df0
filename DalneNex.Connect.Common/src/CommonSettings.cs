namespace DalneNex.Connect.Common
{
    /// <summary>
    /// AppType defaults to DalneNex. The other properties start null until set.
    /// </summary>
    public class CommonSettings
    {
        public CommonSettings()
        {
            AppType = ApplicationType.DalneNex;
        }

        public string AppName { get; set; }
        public string CacheFolder { get; set; }
        public string MagiCADVersion { get; set; }
        public UpdateChecker PluginUpdater { get; set; }
        public ApplicationType AppType { get; set; }

        public enum ApplicationType
        {
            DalneNex,
            SelTool,
            Plugin,
            Welvidor,
            Hood
        }
    }
}
