/*
 * Decides whether the add-in's ribbon tab is shown, based on MagiCAD's stored user preferences for
 * the running Revit version. ShowCloudTab shows the tab by default. It hides the tab only when all
 * of these hold: MagiCAD is loaded, its current-user settings key is found, both the Revit and
 * MagiCAD versions qualify, userPreferences is positive, and bit 8 of userPreferences is clear.
 */
using DalneNex.Connect.Common;
using Microsoft.Win32;
using System;
using Progman.RevitCommonUtils;
using System.Linq;
using RenriRix.Data;
using Autodesk.Revit.ApplicationServices;
#region MagiCADChecker

namespace DalneNex.Connect.Revit
{
    public class MagiCADChecker
    {
        private const string RegMagiCADPath = "SOFTWARE\\Welvidor Oy\\MagiCAD-RS\\";

        private string appName;
        private string platformVersion;
        private string magiCADAddInFile = "MagiCAD.addin";

        /// <summary>
        /// Creates new instance
        /// </summary>
        /// <param name="platformVersion"></param>
        public MagiCADChecker(string platformVersion, string appName)
        {
            this.appName = appName;
            this.platformVersion = platformVersion;
            // Builds the manifest path for this version, e.g. for "2020" it ends in
            // \Autodesk\Revit\Addins\2020\MagiCAD.addin.
            this.magiCADAddInFile = String.Format(@"{0}\{1}\{2}\{3}\{4}\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", platformVersion, magiCADAddInFile);
        }

        public bool ShowCloudTab()
        {
            bool showTab = true;
            try
            {
                if (GALSARENRevitUtils.IsMagiCADLoaded(platformVersion))
                {
                    //get magicad version from registry
                    RegistryKey mcadVerKey =
                        Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}", RegMagiCADPath,
                            (Convert.ToInt32(platformVersion) + 1).ToString(), platformVersion));
                    // Uses the same name sequence as
                    // GALSARENRevitUtils.GetRegistryKeyForMagiCADPlatform, but only under
                    // HKEY_CURRENT_USER. For "2020" it tries 2021_r2020, 2020_r2020 and then
                    // 2019_r2020.
                    if (mcadVerKey == null)
                    {
                        mcadVerKey = Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                            RegMagiCADPath, platformVersion, platformVersion));
                        //check with current version
                        if (mcadVerKey == null)
                        {
                            mcadVerKey = Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                                RegMagiCADPath,
                                (Convert.ToInt32(platformVersion) - 1).ToString(), platformVersion));
                        }
                    }

                    if (mcadVerKey != null)
                    {
                        object magicadVersion = mcadVerKey.GetValue("CurrentVersion");
                        object userPreferences = mcadVerKey.GetValue("userPreferences");
                        mcadVerKey.Close();

                        if (magicadVersion != null)
                        {
                            int pl_version = 0;
                            // TryParse would leave 0 for a non-numeric version, but
                            // Convert.ToInt32 above has already thrown in that case. That path
                            // therefore ends in the catch, and the tab stays shown.
                            Int32.TryParse(platformVersion, out pl_version);

                            if (pl_version > 2016)
                            {
                                string mcad_version = Convert.ToString(magicadVersion);
                                int mcad_year = 0;
                                Int32.TryParse(mcad_version.Substring(0, 4), out mcad_year);
                                if (mcad_year >= 2017 && mcad_version.ToUpper().Contains("UR"))
                                {
                                    if (userPreferences != null)
                                    {
                                        int userPreferencesValue = Convert.ToInt32(userPreferences);
                                        // Zero or negative preferences leave the tab shown. A
                                        // positive value decides by bit 8: 256 or 257 show the
                                        // tab, and 255 hides it.
                                        if (userPreferencesValue > 0)
                                        {
                                            showTab = IsBitSet(userPreferencesValue, 8);
                                        }
                                    }

                                }
                            }


                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any error is shown under appName, and the default true is returned.
                Utils.ShowErrorMessage(appName, exc.Message);
            }

            return showTab;
        }

        private bool IsBitSet(int value, int pos)
        {
            // pos counts from 0, so pos 8 tests the 256 mask.
            return (value & (1 << pos)) != 0;
        }
    }
    #endregion
}
