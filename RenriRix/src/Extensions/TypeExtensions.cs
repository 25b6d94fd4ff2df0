using System;
using System.Linq;
using RenriRix.Utils.QPD;

namespace RenriRix.Extensions
{
    /// <summary>
    /// How a CLR type is stored in a QPD file: as a simple value, as an array of them, or as a
    /// complex value of one of the library's struct classes.
    /// </summary>
    public static class TypeExtensions
    {
        private static readonly Type[] SimpleTypes =
        {
            typeof(byte), typeof(short), typeof(int), typeof(long), typeof(ushort), typeof(uint), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal), typeof(string),
        };

        public static bool IsSimpleTypeInQpd(this Type type)
        {
            return SimpleTypes.Contains(type);
        }

        public static bool IsArrayInQpd(this Type type)
        {
            return type.IsArray && type.GetArrayRank() == 1;
        }

        public static Type GetElementTypeInQpd(this Type type)
        {
            return type.IsArrayInQpd() ? type.GetElementType() : null;
        }

        public static bool IsComplexTypeInQpd(this Type type)
        {
            return !type.IsArray && eaid.TryGetComplexType(type.Name) == type;
        }
    }
}
