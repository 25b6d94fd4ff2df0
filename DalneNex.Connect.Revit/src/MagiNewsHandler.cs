/*
 * Keeps the Revit and MagiCAD version strings given at construction and uses them to start and
 * stop a MagiNewsStarter. A blank MagiCAD version makes LaunchMagiNews do nothing. CloseMagiNews
 * acts only after a launch has created the starter.
 */
using System;
using DalneNex.Connect.Common;

namespace DalneNex.Connect.Revit
{
    /// <summary>
    /// Handles MagiNews creation and closing
    /// </summary>
    public class MagiNewsHandler
    {
        private MagiNewsStarter maginews;

        string magicadVersion;
        string revitVersion;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <param name="magiVersion"></param>
        public MagiNewsHandler(string versionNumber, string magiVersion)
        {
            this.revitVersion = versionNumber;
            this.magicadVersion = magiVersion;
        }
        #region Public methods
        /// <summary>
        /// Starts MagiNews
        /// </summary>
        public void LaunchMagiNews()
        {
            if (!String.IsNullOrWhiteSpace(magicadVersion))
            {
                // The platform name joins the prefix and the version, e.g. "Revit" and "2020" give
                // "Revit2020".
                var platform = String.Format("{0}{1}", "Revit", revitVersion);
                maginews = new MagiNewsStarter("DalneNex", platform, magicadVersion);
                maginews.StartMagiNews();
            }
        }
        /// <summary>
        /// Closes MagiNews
        /// </summary>
        public void CloseMagiNews()
        {
            if (maginews != null)
            {
                maginews.ShutDownMagiNews();
            }
        }

        #endregion Public methods

    }
}
