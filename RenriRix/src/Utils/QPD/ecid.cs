using MagiQpd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenriRix.Utils.QPD
{
    /// <summary>
    /// Extended CID.
    /// </summary>
    public class ecid : MagiQpd.cid
    {
        private static Dictionary<uint, string> cidNames;

        private static Dictionary<uint, string> CidNames
        {
            get
            {
                if (cidNames == null)
                {
                    Dictionary<uint, string> names = new Dictionary<uint, string>();
                    // Same rule as the attribute map: public literal UInt32 constants, inherited
                    // ones included.
                    foreach (FieldInfo fi in typeof(cid).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).Where(fi => fi.FieldType == typeof(UInt32) && fi.IsLiteral && !fi.IsInitOnly).ToArray())
                    {
                        // Duplicate class id values make Add throw on first access.
                        names.Add((UInt32)fi.GetValue(null), fi.Name);
                    }
                    // Assigned only once filled, so another thread never reads a partial map.
                    cidNames = names;
                }

                return cidNames;
            }
        }

        /// <summary>
        /// Given a class name, return the class ID as an integer
        /// </summary>
        /// <param name="className"> The name of the class to convert to a class ID</param>
        /// <returns>The class ID</returns>
        public static uint GetClassID(string className)
        {
            // An unknown name gives the default pair, so the result is 0, which is
            // indistinguishable from an id of 0.
            return CidNames.FirstOrDefault(kvp => kvp.Value == className).Key;
        }

        /// <summary>
        /// Gets the class IDs.
        /// </summary>
        /// <returns>A list of all class IDs</returns>
        public static List<uint> GetClassIDs()
        {
            return CidNames.Keys.ToList();
        }

        /// <summary>
        /// Given a class ID, return the class name as an string
        /// </summary>
        /// <param name="classID">The class ID to convert to a class name</param>
        /// <returns>The class name</returns>
        public static string GetClassName(uint classID)
        {
            try
            {
                // An unknown id throws from the indexer and the catch turns it into null.
                return CidNames[classID];
            }
            catch
            {
                return null;
            }
        }
    }
}
