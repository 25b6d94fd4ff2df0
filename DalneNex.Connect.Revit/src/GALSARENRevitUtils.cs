/*
 * Static helpers that pick the add-in's UI language, read MagiCAD settings from the registry and
 * check Revit state before a command runs. Language selection starts in GetUILanguage. If
 * IsMagiCADLoaded finds the assembly named in the version's .addin manifest already loaded in this
 * process, ReadMagiCADLanguage maps a numeric registry code to a language tag; otherwise
 * GetRevitUILang maps Revit's LanguageType. GetRegistryKeyForMagiCADPlatform is the shared lookup
 * for the version's settings key, and each caller closes the key it receives. Several methods
 * swallow exceptions and return a default instead of throwing.
 */
using DalneNex.Connect.Common;
using RenriRix.Data;
using Microsoft.Win32;
using Progman.MagiCAD.API.V1;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DalneNex.Connect.Revit
{
    public class GALSARENRevitUtils
    {
        /// <summary>
        /// Registry path prefix under which per-version subkeys, named like "2021_r2020", are
        /// looked up.
        /// </summary>
        private const string RegMagiCADPath = "SOFTWARE\\Welvidor Oy\\MagiCAD-RS\\";

        /// <summary>
        /// Save magicad language to registry
        /// </summary>
        /// <param name="magiRevClient"></param>
        /// <param name="versionNumber"></param>
        public static void SaveMagiCADLanguage(object magiRevClient, string versionNumber)
        {
            // Every failure, including registry access errors, is swallowed, so saving the
            // language never stops the caller.
            try
            {
                string regPath = "SOFTWARE\\Welvidor Oy\\DalneNex Connect";
                // The key is opened writable so SetValue below can write to it, and it is created
                // when absent.
                RegistryKey galsarenRegKey = Registry.CurrentUser.OpenSubKey(regPath, true);
                if (galsarenRegKey == null)
                    galsarenRegKey = Registry.CurrentUser.CreateSubKey(regPath);

                // The using block disposes the key on exit, whether it was opened or newly
                // created.
                using (galsarenRegKey)
                {
                    if (galsarenRegKey != null && magiRevClient != null)
                    {
                        // Only a client implementing IApiAccess supplies a language; any other
                        // object leaves the registry unchanged.
                        IApiAccess magiApi = magiRevClient as IApiAccess;
                        if (magiApi != null)
                        {
                            string language = magiApi.Info.UiLanguage;
                            // The value name is built from the version, e.g. version "2020" gives
                            // "MCREV_2020_lang".
                            galsarenRegKey.SetValue(String.Format("{0}_{1}_{2}", "MCREV", versionNumber, "lang"), language.ToString());
                        }
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Gets ui language
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <param name="lt"></param>
        public static string GetUILanguage(string versionNumber, Autodesk.Revit.ApplicationServices.LanguageType lt)
        {
            // Either branch overwrites this value. ReadMagiCADLanguage falls back to "en" itself,
            // while GetRevitUILang returns an empty string for unmapped languages.
            string uiLanguage = "en";

            // The two branches return differently shaped tags: short codes such as "de" from the
            // MagiCAD registry, and region tags such as "de-DE" from Revit.
            if (IsMagiCADLoaded(versionNumber))
            {
                uiLanguage = ReadMagiCADLanguage(versionNumber);
            }
            else
            {
                uiLanguage = GetRevitUILang(lt);
            }
            return uiLanguage;
        }

        /// <summary>
        /// Finds the registry key holding MagiCAD settings for a Revit version, trying names of the
        /// form "{MagiCAD version}_r{Revit version}". For "2020" it tries 2021_r2020, 2020_r2020
        /// and then 2019_r2020 under HKEY_CURRENT_USER, then the same three under
        /// HKEY_LOCAL_MACHINE. It returns the first key that opens read-only, or null. A
        /// non-numeric version makes Convert.ToInt32 throw, and this method does not catch it. The
        /// caller owns and must close the returned key.
        /// </summary>
        public static RegistryKey GetRegistryKeyForMagiCADPlatform(string versionNumber)
        {
            RegistryKey mcadVerKey =
                        Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}", RegMagiCADPath,
                            (Convert.ToInt32(versionNumber) + 1).ToString(), versionNumber));
            if (mcadVerKey == null)
            {
                mcadVerKey = Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                    RegMagiCADPath, versionNumber, versionNumber));
                //check with current version
                if (mcadVerKey == null)
                {
                    mcadVerKey = Registry.CurrentUser.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                        RegMagiCADPath,
                        (Convert.ToInt32(versionNumber) - 1).ToString(), versionNumber));

                    // The search moves to the machine-wide hive only after all three current-user
                    // names fail.
                    if (mcadVerKey == null)
                    {
                        mcadVerKey =
                        Registry.LocalMachine.OpenSubKey(String.Format(@"{0}{1}_r{2}", RegMagiCADPath,
                            (Convert.ToInt32(versionNumber) + 1).ToString(), versionNumber));
                        if (mcadVerKey == null)
                        {
                            mcadVerKey = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                                RegMagiCADPath, versionNumber, versionNumber));
                            //check with current version
                            if (mcadVerKey == null)
                            {
                                mcadVerKey = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}{1}_r{2}",
                                    RegMagiCADPath,
                                    (Convert.ToInt32(versionNumber) - 1).ToString(), versionNumber));
                            }
                        }

                    }

                }
            }
            return mcadVerKey;

        }
        /// <summary>
        /// Reads magicad language
        /// </summary>
        /// <param name="versionNumber"></param>
        public static string ReadMagiCADLanguage(string versionNumber)
        {
            // This is the result when MagiCAD is not loaded, no key or value exists, the code is
            // not mapped, or anything throws.
            string uiLanguage = "en";
            try
            {
                if (IsMagiCADLoaded(versionNumber))
                {
                    RegistryKey mcadVerKey = GetRegistryKeyForMagiCADPlatform(versionNumber);
                    if (mcadVerKey != null)
                    {
                        // The value is read before Close, because a closed RegistryKey can no
                        // longer be queried.
                        object interfaceLang = mcadVerKey.GetValue("InterfaceLng");
                        mcadVerKey.Close();
                        if (interfaceLang != null)
                        {
                            // Maps the stored numeric code to a language tag; 1514 and any code
                            // not listed keep "en".
                            switch (System.Convert.ToInt32(interfaceLang))
                            {
                                case 1514:
                                    break;
                                case 1512:
                                    uiLanguage = "en";
                                    break;
                                case 1513:
                                    uiLanguage = "de";
                                    break;
                                case 1515:
                                    uiLanguage = "fr";
                                    break;
                                case 1528:
                                    uiLanguage = "ru";
                                    break;
                                case 1539:
                                    uiLanguage = "zh-CN";
                                    break;
                                default:
                                    break;

                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return uiLanguage;
        }
        /// <summary>
        /// Is MagiCAD plugin loaded to Revit
        /// </summary>
        /// <returns></returns>
        public static bool IsMagiCADLoaded(string platformVersion)
        {
            bool loaded = false;
            try
            {
                string magiCADAddInFile = "MagiCAD.addin";
                // The manifest path depends on the Revit version, e.g. for "2020" it is
                // {CommonApplicationData}\Autodesk\Revit\Addins\2020\MagiCAD.addin.
                magiCADAddInFile = String.Format(@"{0}\{1}\{2}\{3}\{4}\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", platformVersion, magiCADAddInFile);

                if (!string.IsNullOrEmpty(magiCADAddInFile) && System.IO.File.Exists(magiCADAddInFile))
                {
                    var manifest = XDocument.Load(magiCADAddInFile);
                    if (manifest != null)
                    {
                        // Takes the Assembly element of the first AddIn entry. If the manifest has
                        // no AddIn element, FirstOrDefault yields null and the resulting exception
                        // goes to the catch below.
                        XElement assemblyEl = manifest.Root.Elements(XName.Get("AddIn")).FirstOrDefault().Element(XName.Get("Assembly"));
                        if (assemblyEl != null)
                        {
                            // Loaded means some non-dynamic assembly in the current AppDomain came
                            // from exactly the path the manifest names. string.Equals is ordinal
                            // here, so the paths must match character for character, including
                            // case.
                            loaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => !a.IsDynamic && assemblyEl.Value.Equals(a.ManifestModule.FullyQualifiedName));
                        }
                    }
                }
                return loaded;
            }
            catch (Exception exc)
            {
                // Errors are shown to the user with an empty title, and the method returns false
                // because loaded was never set.
                Utils.ShowErrorMessage(string.Empty, exc.Message);
                return loaded;
            }

        }

        /// <summary>
        /// Gets MagiCAD version from registry
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <returns></returns>
        public static string GetMagiCADVersion(string versionNumber)
        {
            // Stays empty whenever the version cannot be read or does not qualify.
            string magicadVersion = String.Empty;
            try
            {
                // The registry lookup runs only when the MagiCAD assembly is not loaded in this
                // process; when it is loaded, the result stays empty.
                if (!IsMagiCADLoaded(versionNumber))
                {
                    RegistryKey mcadVerKey = GetRegistryKeyForMagiCADPlatform(versionNumber);

                    if (mcadVerKey != null)
                    {
                        object version = mcadVerKey.GetValue("CurrentVersion");
                        mcadVerKey.Close();
                        if (version != null)
                        {
                            int mcad_year = 0;
                            // The first four characters are taken as a year. A value shorter than
                            // four characters throws, the exception is swallowed and the result
                            // stays empty; a non-numeric prefix leaves mcad_year at 0.
                            Int32.TryParse(version.ToString().Substring(0, 4), out mcad_year);
                            // The value qualifies only when its year is 2017 or later and it
                            // contains "UR" in any case. A value starting "2016" therefore yields
                            // an empty string even if it contains "UR".
                            if (mcad_year >= 2017 && version.ToString().ToUpper().Contains("UR"))
                            {
                                magicadVersion = version.ToString();
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            return magicadVersion;
        }



        /// <summary>
        /// Checks that view is valid
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static bool CheckValidView(string appName, Autodesk.Revit.UI.UIDocument uiDoc)
        {
            string errorMsg = String.Empty;
            bool allOk = false;
            // The checks run in order and the first match sets the message: family document first,
            // then the project browser, then elevation and section views. Any other view passes.
            if (uiDoc.Document.IsFamilyDocument)
            {
                errorMsg = "Command is not allowed in Family document.";
            }
            else if (uiDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.ProjectBrowser)
            {
                errorMsg = "Please select Floor plan view.";
            }
            else if (uiDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Elevation || uiDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Section)
            {
                errorMsg = "This type of component cannot be placed in Elevation or Section view.";
            }
            else
            {
                allOk = true;
            }

            // The error is shown here, so callers only need the returned flag.
            if (!allOk)
                Utils.ShowErrorMessage(appName, errorMsg);

            return allOk;
        }

        /// <summary>
        /// Returns Revit ui language using Revit's LanguageType 
        /// </summary>
        /// <param name="lt">LanguageType</param>
        /// <returns>UI language</returns>
        public static string GetRevitUILang(Autodesk.Revit.ApplicationServices.LanguageType lt)
        {
            // Both Chinese variants map to "zh-CN". Any LanguageType not listed yields an empty
            // string rather than a default tag.
            switch (lt)
            {
                case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Simplified:
                    return "zh-CN";

                case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Traditional:
                    return "zh-CN";

                case Autodesk.Revit.ApplicationServices.LanguageType.Czech:
                    return "cs-CZ";

                case Autodesk.Revit.ApplicationServices.LanguageType.German:
                    return "de-DE";

                case Autodesk.Revit.ApplicationServices.LanguageType.English_USA:
                    return "en-US";

                case Autodesk.Revit.ApplicationServices.LanguageType.Spanish:
                    return "es-ES";

                case Autodesk.Revit.ApplicationServices.LanguageType.French:
                    return "fr-FR";

                case Autodesk.Revit.ApplicationServices.LanguageType.Hungarian:
                    return "hu-HU";

                case Autodesk.Revit.ApplicationServices.LanguageType.Italian:
                    return "it-IT";

                case Autodesk.Revit.ApplicationServices.LanguageType.Japanese:
                    return "ja-JP";

                case Autodesk.Revit.ApplicationServices.LanguageType.Korean:
                    return "ko-KR";

                case Autodesk.Revit.ApplicationServices.LanguageType.Polish:
                    return "pl-PL";

                case Autodesk.Revit.ApplicationServices.LanguageType.Portuguese_Brazilian:
                    return "pt-BR";

                case Autodesk.Revit.ApplicationServices.LanguageType.Russian:
                    return "ru-RU";

                case Autodesk.Revit.ApplicationServices.LanguageType.Dutch:
                    return "nl-NL";
                default:
                    return String.Empty;
            }

        }
        /// <summary>
        /// Takes active revit button settings for selected product
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="productData"></param>
        /// <param name="activeSettings"></param>
        /// <returns></returns>
        public static bool TakeActiveSettings(ApplicationSettings settings, SelectionToolProductData productData, ref RevitButton activeSettings)
        {
            bool success = false;
            // When no button carries part properties, the global ActiveSettings are used and true
            // is returned. All() is also true for an empty button list, so that case takes this
            // branch too.
            if (!settings.RevitSettings.Buttons.All(p => p.PartProperties.Count == 0))
            {
                // Picks the first button with a part property whose PartClass equals the product's
                // PartClassID. If none matches, activeSettings is overwritten with null, an error
                // is shown and false is returned.
                activeSettings = settings.RevitSettings.Buttons.FirstOrDefault(p => p.PartProperties.Any(c => (int)c.PartClass == productData.PartClassID));
                if (activeSettings == null)
                {
                    Utils.ShowErrorMessage(settings.AppName, "Can not find settings for selected part class " + productData.PartClassName);
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                activeSettings = settings.ActiveSettings;
                success = true;
            }

            return success;
        }

    }
}
