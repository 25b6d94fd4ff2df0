// Stand-in for the Qbase library's CQbaseFile: a small working record database (a .qpd product
// file) held in memory, read from and written to a stream. Only the members the project calls.
//
// Records are keyed by class id and record id; a numeric record id is the same record as its
// decimal string. All reads and writes act on the active record, a working copy of the stored
// one: saveRec stores it, and fetching, walking or creating another record drops what was not
// saved.
//
// The stream holds UTF-8 JSON of this stand-in's own:
//   { "Format": "Qbase stand-in 1", "Records": [ { "ClassId": 4476241, "Id": "...",
//     "Attributes": { "1505": { "Type": "qbSTRING", "Members": [ "..." ] },
//                     "1647": { "Type": "qbSTRUCT", "Struct": "MagiQpd.CConnectionPortSizes, MagiQpd",
//                               "Members": [ { ... } ] } },
//     "Attachment": "<base64>" } ] }
// A scalar is an attribute of one member; more members make a fixed-length array.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Qbase
{
    public class CQbaseFile
    {
        private const string fileFormat = "Qbase stand-in 1";

        private List<CQbRecord> records = new List<CQbRecord>();
        private List<CQbFilter> filters = new List<CQbFilter>();
        private CQbRecord storedRecord;
        private CQbRecord activeRecord;
        private uint walkClassId;
        private int walkIndex = -1;
        private bool fileOpen;

        #region File

        /// <summary>
        /// Loads the whole buffer of the stream, whatever its position. An empty stream or one of
        /// another format gives false and an empty database; malformed content throws.
        /// </summary>
        public bool readStreamBuffer(MemoryStream stream)
        {
            closeDatabase();
            CQbContent content = JsonConvert.DeserializeObject<CQbContent>(Encoding.UTF8.GetString(stream.ToArray()));
            if (content == null || content.Format != fileFormat)
                return false;
            records = content.Records ?? new List<CQbRecord>();
            fileOpen = true;
            return true;
        }

        /// <summary>
        /// Writes the saved records into the stream (a new one if null) and leaves it at position 0.
        /// </summary>
        public bool writeStreamBuffer(ref MemoryStream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new CQbContent { Format = fileFormat, Records = records }, Formatting.Indented));
            stream = stream ?? new MemoryStream();
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return true;
        }

        public bool closeDatabase()
        {
            records = new List<CQbRecord>();
            filters.Clear();
            activate(null);
            walkIndex = -1;
            fileOpen = false;
            return true;
        }

        public bool isFileOpen()
        {
            return fileOpen;
        }

        /// <summary>
        /// Writes the active record's attachment into the stream (a new one if null) and leaves it at
        /// position 0. Without an attachment the stream is left empty and the result is false.
        /// </summary>
        public bool getAttachment(ref MemoryStream stream)
        {
            stream = stream ?? new MemoryStream();
            stream.SetLength(0);
            if (activeRecord?.Attachment == null)
                return false;
            stream.Write(activeRecord.Attachment, 0, activeRecord.Attachment.Length);
            stream.Position = 0;
            return true;
        }

        #endregion

        #region Records

        public bool fetchEqualRec(uint classId, uint recordId)
        {
            return fetchEqualRec(classId, numericId(recordId));
        }

        /// <summary>
        /// Makes the record active; when there is none, no record is active afterwards.
        /// </summary>
        public bool fetchEqualRec(uint classId, string recordId)
        {
            activate(find(classId, recordId));
            return activeRecord != null;
        }

        public bool existRec(uint classId, uint recordId)
        {
            return existRec(classId, numericId(recordId));
        }

        public bool existRec(uint classId, string recordId)
        {
            return find(classId, recordId) != null;
        }

        public bool createRec(uint classId, uint recordId)
        {
            return createRec(classId, numericId(recordId));
        }

        /// <summary>
        /// Stores a new empty record and makes it active. False if the id is empty or taken.
        /// </summary>
        public bool createRec(uint classId, string recordId)
        {
            if (string.IsNullOrEmpty(recordId) || find(classId, recordId) != null)
                return false;
            CQbRecord record = new CQbRecord { ClassId = classId, Id = recordId };
            records.Add(record);
            activate(record);
            return true;
        }

        public bool deleteRec(uint classId, string recordId)
        {
            CQbRecord record = find(classId, recordId);
            if (record == null)
                return false;
            if (records.IndexOf(record) <= walkIndex)
                walkIndex--;
            records.Remove(record);
            if (record == storedRecord)
                activate(null);
            return true;
        }

        /// <summary>
        /// Starts a walk over the records of the class that pass every filter, in the order they were
        /// created, and makes the first one active.
        /// </summary>
        public bool fetchFirstMember(uint classId)
        {
            walkClassId = classId;
            walkIndex = -1;
            return fetchNextMember();
        }

        public bool fetchNextMember()
        {
            while (++walkIndex < records.Count)
            {
                CQbRecord record = records[walkIndex];
                if (record.ClassId == walkClassId && filters.All(filter => filter.passes(record)))
                {
                    activate(record);
                    return true;
                }
            }
            activate(null);
            return false;
        }

        public bool getObjId(ref string id)
        {
            if (activeRecord == null)
                return false;
            id = activeRecord.Id;
            return true;
        }

        /// <summary>
        /// Renames the active record; saveRec stores the new id. False if another record of the class
        /// has that id.
        /// </summary>
        public bool setObjId(string newId)
        {
            if (activeRecord == null || string.IsNullOrEmpty(newId))
                return false;
            CQbRecord other = find(activeRecord.ClassId, newId);
            if (other != null && other != storedRecord)
                return false;
            activeRecord.Id = newId;
            return true;
        }

        public bool saveRec()
        {
            int index = records.IndexOf(storedRecord);
            if (activeRecord == null || index < 0)
                return false;
            records[index] = storedRecord = activeRecord.copy();
            return true;
        }

        #endregion

        #region Filters

        public void resetFilters()
        {
            filters.Clear();
        }

        // Operators: "EQ", "GT", "LT", or "" for records that have the attribute at all. A record
        // passes a comparison when one member of the attribute does.
        public void setFilter(short attrId, string compareOperator, short value)
        {
            addFilter(attrId, compareOperator, value);
        }

        public void setFilter(short attrId, string compareOperator, int value)
        {
            addFilter(attrId, compareOperator, value);
        }

        public void setFilter(short attrId, string compareOperator, float value)
        {
            addFilter(attrId, compareOperator, value);
        }

        public void setFilter(short attrId, string compareOperator, double value)
        {
            addFilter(attrId, compareOperator, value);
        }

        public void setFilter(short attrId, string compareOperator, string value)
        {
            addFilter(attrId, compareOperator, value, true);
        }

        private void addFilter(short attrId, string compareOperator, object value, bool isText = false)
        {
            compareOperator = compareOperator ?? string.Empty;
            if (!new[] { "", "EQ", "GT", "LT" }.Contains(compareOperator))
                throw new ArgumentException($"Unknown compare operator '{compareOperator}'.", nameof(compareOperator));
            filters.Add(new CQbFilter { AttrId = attrId, Operator = compareOperator, Value = value, IsText = isText });
        }

        #endregion

        #region Attributes

        public bool getAttributeIterator(ref CQbAttributeIterator iterator)
        {
            if (activeRecord == null)
                return false;
            iterator = iterator ?? new CQbAttributeIterator();
            iterator.attributes = activeRecord.Attributes.ToList();
            return true;
        }

        public bool removeAttribute(short attrId)
        {
            return activeRecord != null && activeRecord.Attributes.Remove(attrId);
        }

        public bool getByte(short attrId, ref byte value) { return getOne(attrId, qbDatatypeId.qbCHAR, ref value); }
        public bool getShort(short attrId, ref short value) { return getOne(attrId, qbDatatypeId.qbINT16, ref value); }
        public bool getLong(short attrId, ref int value) { return getOne(attrId, qbDatatypeId.qbINT32, ref value); }
        public bool getFloat(short attrId, ref float value) { return getOne(attrId, qbDatatypeId.qbREAL32, ref value); }
        public bool getDouble(short attrId, ref double value) { return getOne(attrId, qbDatatypeId.qbREAL64, ref value); }
        public bool getStr(short attrId, ref string value) { return getOne(attrId, qbDatatypeId.qbSTRING, ref value); }

        public bool getByteArray(short attrId, ref byte[] values) { return getAll(attrId, qbDatatypeId.qbCHAR, ref values); }
        public bool getShortArray(short attrId, ref short[] values) { return getAll(attrId, qbDatatypeId.qbINT16, ref values); }
        public bool getLongArray(short attrId, ref int[] values) { return getAll(attrId, qbDatatypeId.qbINT32, ref values); }
        public bool getFloatArray(short attrId, ref float[] values) { return getAll(attrId, qbDatatypeId.qbREAL32, ref values); }
        public bool getDoubleArray(short attrId, ref double[] values) { return getAll(attrId, qbDatatypeId.qbREAL64, ref values); }
        public bool getStrArray(short attrId, ref string[] values) { return getAll(attrId, qbDatatypeId.qbSTRING, ref values); }

        public bool setByte(short attrId, byte value) { return set(attrId, qbDatatypeId.qbCHAR, new[] { value }); }
        public bool setShort(short attrId, short value) { return set(attrId, qbDatatypeId.qbINT16, new[] { value }); }
        public bool setLong(short attrId, int value) { return set(attrId, qbDatatypeId.qbINT32, new[] { value }); }
        public bool setFloat(short attrId, float value) { return set(attrId, qbDatatypeId.qbREAL32, new[] { value }); }
        public bool setDouble(short attrId, double value) { return set(attrId, qbDatatypeId.qbREAL64, new[] { value }); }
        public bool setStr(short attrId, string value) { return set(attrId, qbDatatypeId.qbSTRING, new[] { value }); }

        public bool setByteArray(short attrId, byte[] values) { return set(attrId, qbDatatypeId.qbCHAR, values); }
        public bool setShortArray(short attrId, short[] values) { return set(attrId, qbDatatypeId.qbINT16, values); }
        public bool setLongArray(short attrId, int[] values) { return set(attrId, qbDatatypeId.qbINT32, values); }
        public bool setFloatArray(short attrId, float[] values) { return set(attrId, qbDatatypeId.qbREAL32, values); }
        public bool setDoubleArray(short attrId, double[] values) { return set(attrId, qbDatatypeId.qbREAL64, values); }
        public bool setStrArray(short attrId, string[] values) { return set(attrId, qbDatatypeId.qbSTRING, values); }

        /// <summary>
        /// Reads a struct attribute's first member as the given type, or as the type it was stored
        /// with when type is null. Null when absent or not a struct.
        /// </summary>
        public object getStruct(short attrId, Type type)
        {
            Array values = getStructArray(attrId, type);
            return values != null && values.Length > 0 ? values.GetValue(0) : null;
        }

        /// <summary>
        /// Reads a struct attribute as an array of the given element type, or of the type it was
        /// stored with when type is null. Null when absent or not a struct.
        /// </summary>
        public Array getStructArray(short attrId, Type type)
        {
            CQbAttribute attribute = attributeOf(attrId, qbDatatypeId.qbSTRUCT);
            if (attribute == null)
                return null;
            type = type ?? (attribute.Struct == null ? null : Type.GetType(attribute.Struct, false));
            if (type == null)
                return null;
            Array values = Array.CreateInstance(type, attribute.Members.Count);
            for (int i = 0; i < values.Length; i++)
                values.SetValue(attribute.Members[i].ToObject(type), i);
            return values;
        }

        public bool setStruct(short attrId, object value)
        {
            return value != null && setStructArray(attrId, new[] { value });
        }

        /// <summary>
        /// Stores the public fields and properties of each element; the element type recorded is
        /// that of the first element that is not null.
        /// </summary>
        public bool setStructArray(short attrId, Array values)
        {
            if (values == null)
                return false;
            object[] elements = values.Cast<object>().ToArray();
            Type type = elements.FirstOrDefault(element => element != null)?.GetType() ?? values.GetType().GetElementType();
            return set(attrId, qbDatatypeId.qbSTRUCT, elements.Select(element => element == null ? JValue.CreateNull() : JToken.FromObject(element)).ToArray(),
                type.FullName + ", " + type.Assembly.GetName().Name);
        }

        #endregion

        #region Internals

        private static string numericId(uint recordId)
        {
            return recordId.ToString(CultureInfo.InvariantCulture);
        }

        private CQbRecord find(uint classId, string recordId)
        {
            return records.FirstOrDefault(record => record.ClassId == classId && record.Id == recordId);
        }

        private void activate(CQbRecord record)
        {
            storedRecord = record;
            activeRecord = record?.copy();
        }

        private CQbAttribute attributeOf(short attrId, qbDatatypeId type)
        {
            CQbAttribute attribute = null;
            if (activeRecord == null || !activeRecord.Attributes.TryGetValue(attrId, out attribute) || attribute.Type != type)
                return null;
            return attribute;
        }

        private bool getOne<T>(short attrId, qbDatatypeId type, ref T value)
        {
            T[] values = null;
            if (!getAll(attrId, type, ref values) || values.Length == 0)
                return false;
            value = values[0];
            return true;
        }

        private bool getAll<T>(short attrId, qbDatatypeId type, ref T[] values)
        {
            CQbAttribute attribute = attributeOf(attrId, type);
            if (attribute == null)
                return false;
            values = attribute.Members.Select(member => member.ToObject<T>()).ToArray();
            return true;
        }

        private bool set(short attrId, qbDatatypeId type, Array values, string structType = null)
        {
            if (activeRecord == null || values == null)
                return false;
            activeRecord.Attributes[attrId] = new CQbAttribute { Type = type, Struct = structType, Members = new JArray(values.Cast<object>().ToArray()) };
            return true;
        }

        #endregion
    }

    internal class CQbContent
    {
        public string Format;
        public List<CQbRecord> Records;
    }

    internal class CQbRecord
    {
        public uint ClassId;
        public string Id;
        public SortedDictionary<short, CQbAttribute> Attributes = new SortedDictionary<short, CQbAttribute>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] Attachment;

        // Attributes are replaced, never changed in place, so a copy of the map is enough.
        public CQbRecord copy()
        {
            return new CQbRecord { ClassId = ClassId, Id = Id, Attributes = new SortedDictionary<short, CQbAttribute>(Attributes), Attachment = Attachment };
        }
    }

    internal class CQbAttribute
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public qbDatatypeId Type;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Struct;
        public JArray Members;
    }

    internal class CQbFilter
    {
        public short AttrId;
        public string Operator;
        public object Value;
        public bool IsText;

        public bool passes(CQbRecord record)
        {
            CQbAttribute attribute;
            if (!record.Attributes.TryGetValue(AttrId, out attribute))
                return false;
            return Operator == string.Empty || attribute.Members.Any(member => matches(member, attribute.Type));
        }

        // Text is compared ordinally with text; numbers are compared in the attribute's own type, so
        // a float stays equal to itself after a stream round trip.
        private bool matches(JToken member, qbDatatypeId type)
        {
            int order;
            if (IsText && (member.Type == JTokenType.String || member.Type == JTokenType.Null))
                order = string.CompareOrdinal((string)member, (string)Value);
            else if (!IsText && type == qbDatatypeId.qbREAL32)
                order = ((float)member).CompareTo(Convert.ToSingle(Value));
            else if (!IsText && (member.Type == JTokenType.Integer || member.Type == JTokenType.Float))
                order = ((double)member).CompareTo(Convert.ToDouble(Value));
            else
                return false;
            return Operator == "EQ" ? order == 0 : Operator == "GT" ? order > 0 : order < 0;
        }
    }
}
