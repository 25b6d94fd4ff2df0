using System;
using System.Collections.Generic;

namespace RenriRix.Utils.QPD.Data
{
    /// <summary>
    /// A copy of one QPD record: its class id, record id and attributes by id.
    /// </summary>
    public class Entry
    {
        private readonly SortedDictionary<short, ProductAttribute> attributes = new SortedDictionary<short, ProductAttribute>();

        public Entry(uint classID, string id)
        {
            ClassID = classID;
            ID = id;
        }

        public uint ClassID { get; }

        public string ID { get; }

        public bool HasAttribute(short attrId)
        {
            return attributes.ContainsKey(attrId);
        }

        /// <summary>
        /// Adds the attribute with its type and no value.
        /// </summary>
        public void AddAttribute(short attrId, Type type)
        {
            SetAttribute(attrId, null, type);
        }

        /// <summary>
        /// Without a type, the value's own type is taken. A null value leaves the attribute
        /// without value, so that saving the entry removes it from the record.
        /// </summary>
        public void SetAttribute(short attrId, object value, Type type = null)
        {
            ProductAttribute attribute;
            if (!attributes.TryGetValue(attrId, out attribute))
            {
                attribute = new ProductAttribute(attrId, eaid.GetMCName(attrId));
                attributes.Add(attrId, attribute);
            }
            attribute.SetValue(value, type ?? value?.GetType());
        }

        public IEnumerable<ProductAttribute> GetAttributes()
        {
            return attributes.Values;
        }
    }
}
