using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenriRix.Utils.QPD
{
    /// <summary>
    /// Extended EAID.
    /// </summary>
    public class eaid : MagiQpd.aid
    {
        private static Dictionary<short, string> aidNames;

        /// <summary>
        /// Gets the EAID names.
        /// </summary>
        private static Dictionary<short, string> AidNames
        {
            get
            {
                // Lazy build with no lock; two threads on first access could each build and assign
                // a dictionary, but only once it is filled.
                if (aidNames == null)
                {
                    Dictionary<short, string> names = new Dictionary<short, string>();
                    // Only public static constant Int16 fields of the library class are taken;
                    // FlattenHierarchy also pulls in inherited constants.
                    foreach (FieldInfo fi in typeof(MagiQpd.aid).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).Where(fi => fi.FieldType == typeof(Int16) && fi.IsLiteral && !fi.IsInitOnly).ToArray())
                    {
                        // Add throws if two constants share a value, so the library must keep
                        // attribute ids distinct.
                        names.Add((short)fi.GetValue(null), fi.Name);
                    }
                    aidNames = names;
                }

                return aidNames;
            }
        }

        /// <summary>
        /// Gets attribute name by AID-Key.
        /// </summary>
        /// <param name="key">AID-Key</param>
        /// <returns>Name of the attribute matching the AID.</returns>
        public static string GetMCName(short key)
        {
            try
            {
                // An unknown key throws from the indexer and is turned into a null result below.
                return AidNames[key];
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets AID-Key by attribute name.
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <returns>AID-Key of the attribute.</returns>
        public static short GetMCKey(string name)
        {
            try
            {
                // Reverse lookup is a linear scan over all values, not a hashed lookup.
                var query = AidNames.Where(kvp => kvp.Value == name);

                // An unknown name yields 0, so 0 cannot tell "not found" apart from a real key of
                // 0.
                return query.Any() ? query.First().Key : (short)0;
            }
            catch (Exception ex)
            {
            }

            return 0;
        }

        /// <summary>
        /// Does the internal dictionary contain the given key.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Does the internal dictionary contain the given key.</returns>
        public static bool ContainsMCKey(short key)
        {
            return AidNames.ContainsKey(key);
        }

        /// <summary>
        /// Does the internal dictionary contain the given attribute name.
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="partial">Search as part of name</param>
        /// <returns>Does the internal dictionary contain the given attribute name.</returns>
        public static bool ContainsMCName(string name, bool partial = false)
        {
            if (partial)
            {
                // A null name makes Contains throw here; the search is case-sensitive and matches
                // any substring.
                return !string.IsNullOrEmpty(AidNames.Values.FirstOrDefault(v => v.Contains(name)));
            }
            else
            {
                return AidNames.ContainsValue(name);
            }
        }

        /// <summary>
        /// Return a list of EAID names given a search criteria
        /// </summary>
        /// <param name="partial">The criteria to search on</param>
        /// <returns>A list of EAID names</returns>
        public static List<string> GetMCNames(string partial)
        {
            // Case-sensitive substring match; an empty string returns every name.
            return AidNames.Values.Where(n => n.Contains(partial)).ToList();
        }

        /// <summary>
        /// Check whether the value of the given attribute is a complex type
        /// </summary>
        /// <param name="key">AID-Key of the attribute</param>
        /// <returns>Whether the value of the given attribute is a complex type</returns>
        public static bool IsComplexType(short key)
        {
            // An unknown key gives a null name, which becomes "C" and is looked up as class
            // MagiQpd.C.
            return TryGetComplexTypeForAttribute(GetMCName(key), false) != null;
        }

        /// <summary>
        /// Check whether the value of the given attribute is a complex type
        /// </summary>
        /// <param name="name">Name of the given attribute</param>
        /// <returns>Whether the value of the given attribute is a complex type</returns>
        public static bool IsComplexType(string name)
        {
            // Empty is rejected as well as null, both as ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return TryGetComplexTypeForAttribute(name, false) != null;
        }

        /// <summary>
        /// Determines the Complex Type (i.e. 'C'=Class) for the given attribute (i.e. EAID)
        /// </summary>
        /// <param name="attrKey">Attribute</param>
        /// <returns>Complex Type or NULL</returns>
        public static Type TryGetComplexTypeForAttribute(short attrKey, bool asArray)
        {
            return TryGetComplexTypeForAttribute(eaid.GetMCName(attrKey), asArray);
        }

        /// <summary>
        /// Determines the Complex Type (i.e. 'C'=Class) for the given attribute (i.e. EAID)
        /// </summary>
        /// <param name="attrName">Attribute</param>
        /// <returns>Complex Type or NULL</returns>
        public static Type TryGetComplexTypeForAttribute(string attrName, bool asArray)
        {
            // Complex types are named by prefixing "C" to the attribute name, e.g. attribute "Foo"
            // maps to class "CFoo".
            return TryGetComplexType(string.Format("C{0}", attrName), asArray);
        }

        /// <summary>
        /// Determines a ServiceType by given class-name, optionally as array type
        /// </summary>
        /// <param name="className">Name of the class</param>
        /// <param name="asArray">Whether the array type is wanted</param>
        /// <returns>The type or NULL</returns>
        public static Type TryGetComplexType(string className, bool asArray = false)
        {
            if (asArray)
            {
                // The classes are looked up in the library's own assembly; false returns null
                // instead of throwing.
                return typeof(MagiQpd.aid).Assembly.GetType(string.Format("MagiQpd.{0}[]", className), false);
            }

            return typeof(MagiQpd.aid).Assembly.GetType(string.Format("MagiQpd.{0}", className), false);
        }


        // Extension EAIDs
        #region eaid extensions
        public enum AirDeviceDimensionDataFunctionType
        {
            /// <summary>
            /// Several members share a value (STATIC, CONSTANT_ZONEDAMPER_STATIC and FAN_STATIC are
            /// all 40), so ToString or Enum parsing of 40 cannot tell them apart.
            /// </summary>
            STATIC = 40,
            TOTAL = 140,
            CONSTANT_STATIC = 10,
            CONSTANT_TOTAL = 110,
            CONSTANT_VELOCITY_STATIC = 11,
            CONSTANT_VELOCITY_TOTAL = 111,
            FLOATING_STATIC = 12,
            FLOATING_TOTAL = 112,
            CONSTANT_L_STATIC = 13,
            CONSTANT_L_TOTAL = 113,
            FLOWDAMPER_STATIC = 20,
            FLOWDAMPER_TOTAL = 120,
            FLOWDAMPER_VELOCITY_STATIC = 22,
            FLOWDAMPER_VELOCITY_TOTAL = 122,
            CONSTANT_FLOWDAMPER_STATIC = 30,
            CONSTANT_FLOWDAMPER_TOTAL = 130,
            CONSTANT_ZONEDAMPER_STATIC = 40,
            CONSTANT_ZONEDAMPER_TOTAL = 140,
            FAN_STATIC = 40,
            FAN_TOTAL = 140,
            AHU_STATIC = 41,
            AHU_TOTAL = 141,
            AHU_LW_STATIC = 42,
            AHU_LW_TOTAL = 142,
            PUMP_STATIC = 60,
            PUMP_TOTAL = 160,
        }

        public enum CnDeviceDimensionDataFunctionType
        {
            CONSTANT_STATIC = 10,
            CONSTANT_TOTAL = 110,
            CONSTANT_VELOCITY_STATIC = 11,
            CONSTANT_VELOCITY_TOTAL = 111,
            FLOATING_STATIC = 12,
            FLOATING_TOTAL = 112,
            FLOWDAMPER_STATIC = 20,
            FLOWDAMPER_TOTAL = 120,
            FLOWDAMPER_VELOCITY_STATIC = 22,
            FLOWDAMPER_VELOCITY_TOTAL = 122,
            CONSTANT_FLOWDAMPER_STATIC = 30,
            CONSTANT_FLOWDAMPER_TOTAL = 130,
            CONSTANT_ZONEDAMPER_STATIC = 40,
            CONSTANT_ZONEDAMPER_TOTAL = 140,
        }

        public enum HnDeviceDimensionDataFunctionType
        {
            CONSTANT_STATIC = 10,
            CONSTANT_TOTAL = 110,
            CONSTANT_VELOCITY_STATIC = 11,
            CONSTANT_VELOCITY_TOTAL = 111,
            FLOATING_STATIC = 12,
            FLOATING_TOTAL = 112,
            FLOWDAMPER_STATIC = 20,
            FLOWDAMPER_TOTAL = 120,
            FLOWDAMPER_VELOCITY_STATIC = 22,
            FLOWDAMPER_VELOCITY_TOTAL = 122,
            CONSTANT_FLOWDAMPER_STATIC = 30,
            CONSTANT_FLOWDAMPER_TOTAL = 130,
            CONSTANT_ZONEDAMPER_STATIC = 40,
            CONSTANT_ZONEDAMPER_TOTAL = 140,
        }

        /// <summary>
        /// Values read as year and month digits, e.g. 200405, so they compare in order.
        /// </summary>
        public enum QmodelVersionRequirement
        {
            V199800 = 199800,
            V200310 = 200310,
            V200311 = 200311,
            V200405 = 200405,
            V201306 = 201306,
        }
        #endregion
    }
}
