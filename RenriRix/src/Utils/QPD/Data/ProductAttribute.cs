using System;
using System.Linq;
using RenriRix.Extensions;

namespace RenriRix.Utils.QPD.Data
{
    /// <summary>
    /// One attribute of a QPD record: its id, name, CLR type and value. An attribute may have a
    /// type but no value.
    /// </summary>
    public class ProductAttribute
    {
        private object value;

        public ProductAttribute(short attributeID, string name)
        {
            AttributeID = attributeID;
            Name = name;
        }

        public short AttributeID { get; }

        public string Name { get; }

        /// <summary>
        /// Null when the attribute has no type, and then it cannot be written.
        /// </summary>
        public Type Type { get; private set; }

        public Type ElementType => Type?.GetElementTypeInQpd();

        public bool IsSimpleType => Type != null && Type.IsSimpleTypeInQpd();

        public bool IsArray => Type != null && Type.IsArrayInQpd();

        public bool IsComplexType => Type != null && Type.IsComplexTypeInQpd();

        public bool IsValueSet => value != null;

        public void SetValue<T>(T value)
        {
            SetValue(value, typeof(T));
        }

        public void SetValue(object value, Type type)
        {
            this.value = value;
            Type = type;
        }

        /// <summary>
        /// The value as T; a struct array is also given as object[].
        /// </summary>
        public T GetValue<T>()
        {
            if (typeof(T) == typeof(object[]) && value is Array && !(value is object[]))
                return (T)(object)((Array)value).Cast<object>().ToArray();
            return value == null ? default(T) : (T)value;
        }
    }
}
