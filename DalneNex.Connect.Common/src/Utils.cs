/*
 * Static helpers shared across the library: message boxes, a shared temp folder, and copying a QPD
 * stream to a temp file and deleting it. Also assembly version text, enum value lists, and merging
 * an object with JSON overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagiQpdSrv;
using RenriRix.Interfaces;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalneNex.Connect.Common
{
    public static class Utils
    {
        public static void ShowErrorMessage(string caption, string message)
        {
            System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        public static void ShowInfoMessage(string caption, string message)
        {
            System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        public static string GetTempPath()
        {
            // Path.GetTempPath ends with a separator, so this yields a path like
            // ...\Temp\DalneNexConnect.
            string tempPath = string.Format("{0}DalneNexConnect", Path.GetTempPath());
            // The folder is created on demand, so every caller gets a folder that exists.
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        /// <summary>
        /// Errors are swallowed: the path is then an empty string.
        /// </summary>
        public static string SaveDatabaseFile(IProductData data)
        {
            string file = string.Empty;
            try
            {
                string tempPath = Utils.GetTempPath();
                file = string.Format("{0}\\{1}.qpd", tempPath, Guid.NewGuid().ToString());
                // Reads from the stream's current position, and the cast limits the copy to int
                // range. Any exception, including from the stream, turns the result into an empty
                // path.
                int length = (int)data.QpdStream.Length;
                byte[] bytes = new byte[length];

                data.QpdStream.Read(bytes, 0, length);
                File.WriteAllBytes(file, bytes);
            }
            catch
            {
                file = string.Empty;
            }
            return file;
        }

        public static void DeleteTempFile(string file)
        {
            try
            {
                // File.Exists returns false for a null or empty path, so the empty result of a
                // failed SaveDatabaseFile is ignored here.
                if (System.IO.File.Exists(file))
                    System.IO.File.Delete(file);
            }
            catch {}
        }

        public static string GetVersionNumber(Assembly assembly)
        {
            return string.Format("{0}.{1}.{2}", assembly.GetName().Version.Major.ToString(), assembly.GetName().Version.Minor.ToString(), 
                assembly.GetName().Version.Build.ToString());
        }

        public static List<disciplineId> GetDisciplines()
        {
            // Lists every enum value except the one matching eaid's not-yet-initialized value,
            // cast through int for the comparison.
            return new List<disciplineId>(Enum.GetValues(typeof(disciplineId)).Cast<disciplineId>().
                Except(new List<disciplineId>() { (disciplineId)(int)eaid.ID0_notYetInitialized }));
        }

        public static List<partClassId> GetPartClasses()
        {
            // Same filtering as GetDisciplines, applied to part classes.
            return new List<partClassId>(Enum.GetValues(typeof(partClassId)).Cast<partClassId>().
                Except(new List<partClassId>() { (partClassId)(int)eaid.ID0_notYetInitialized }));
        }

        /// <summary>
        /// A fixed list of three electrical disciplines, not derived from the enum.
        /// </summary>
        public static List<disciplineId> GetElectricalDisciplines()
        {
            return new List<disciplineId>()
                {
                    disciplineId.MMId_ElectricalDiscipline,
                    disciplineId.SSId_ElectricalDiscipline,
                    disciplineId.DDId_ElectricalDiscipline
                };
        }

        /// <summary>
        /// Serializes value to a JObject and merges json over it. Matching properties take the json
        /// value, new properties are added, and arrays are unioned rather than replaced. For
        /// {"a":1,"b":[1]} merged with {"a":2,"b":[2]} the result is {"a":2,"b":[1,2]}. Malformed
        /// json makes Parse throw.
        /// </summary>
        public static string CombineData(object value, string json)
        {
            //Marge two json objects with overwrite.
            JObject mainProperties = JObject.FromObject(value);

            // Null or blank json returns the serialized value unchanged.
            if (!string.IsNullOrWhiteSpace(json))
            {
                JObject overwriteProperties = JObject.Parse(json);
                mainProperties.Merge(overwriteProperties, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Union
                });
            }

            return JsonConvert.SerializeObject(mainProperties);
        }

        public enum PluginPlatform
        {
            NotDefined,
            Revit,
            AutoCAD
        }
    }
}
