/*
 * Loads one Qbase file from a memory stream, then reads, writes, copies and deletes its records
 * and their attributes, converting between CLR types and the byte, short, int, float, double,
 * string and struct accessors of CQbaseFile. Most record operations first make a record active
 * with fetchEqualRec or createRec, then call attribute getters or setters that act only on that
 * active record, and end with saveRec when a change must persist. The active record and the
 * filters are state inside the single shared CQbaseFile, so every select-then-read or
 * select-then-write sequence runs under one lock. A file must be loaded with OpenQbaseFile, or
 * passed to the constructor, before any record call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenriRix.Extensions;
using RenriRix.Utils.QPD.Data;
using MagiQpdSrv;
using Qbase;
using qbDatatypeId = Qbase.qbDatatypeId;
using Group = RenriRix.Utils.QPD.Data.Group;

namespace RenriRix.Utils.QPD
{
  /// <summary>
  /// Controller to access qpd files directly through Qbase.
  /// </summary>
  public class QbaseController
  {
    /// <summary>
    /// The file every method works on. It is null until OpenQbaseFile succeeds or the second
    /// constructor supplies one, and CloseQbaseFile sets it back to null.
    /// </summary>
    private CQbaseFile currentQbaseFile;
    private CQbaseFile currentDDQFile;

    /// <summary>
    /// Becomes true as soon as a file is loaded or adopted. OpenQbaseFile throws while this is
    /// true.
    /// </summary>
    public bool HasOpenFile => currentQbaseFile != null;

    /// <summary>
    /// Path given at construction. Only the constructors assign it, through the private setter.
    /// </summary>
    public string DDQFile
    {
      get;
      private set;
    }

    #region Private properties

    private Dictionary<short, Type> AttributeTypeDictionary_m = null;
    /// <summary>
    /// The dictionary is created on first access and the same instance is returned on every later
    /// access.
    /// </summary>
    private Dictionary<short, Type> AttributeTypeDictionary
    {
      get
      {
        AttributeTypeDictionary_m = AttributeTypeDictionary_m ?? new Dictionary<short, Type>();
        return AttributeTypeDictionary_m;
      }
    }

    #endregion

    #region Constructors
    /// <param name="ddqFile">A DDQ file with path.</param>
    public QbaseController(string ddqFile)
    {
      // Only the path is stored and no Qbase file is opened, so HasOpenFile stays false until
      // OpenQbaseFile is called.
      DDQFile = ddqFile;
    }

    /// <param name="qbaseFile">An already opened Qbase file.</param>
    public QbaseController(string ddqFile, CQbaseFile qbaseFile)
      : this(ddqFile)
    {
      // Adopting an already open file makes HasOpenFile true at once, so calling OpenQbaseFile on
      // this instance afterwards throws.
      currentQbaseFile = qbaseFile;
    }
    #endregion

    /// <summary>
    /// Guards the shared CQbaseFile, whose active record and filters are changed by almost every
    /// call. A C# lock is re-entrant for the thread that holds it, so public methods can call
    /// private helpers that lock the same object again without deadlocking.
    /// </summary>
    private object threadLock = new object();

    #region DB open/close/validate/-
    public void OpenQbaseFile(MemoryStream qpdStream)
    {
      if (currentQbaseFile != null)
        throw new ApplicationException("Has already an open Qbase file!");
      lock (threadLock)
      {
        // The stream is read into a fresh CQbaseFile, and the field is set only after
        // readStreamBuffer returns. If reading throws, currentQbaseFile stays null and the
        // controller stays closed.
        CQbaseFile workingQbaseFile = new CQbaseFile();
        workingQbaseFile.readStreamBuffer(qpdStream);
        currentQbaseFile = workingQbaseFile;
      }
    }

    public void CloseQbaseFile()
    {
      if (currentQbaseFile == null)
        throw new NullReferenceException("There is no open Qbase file.");
      lock (threadLock)
      {
        // If closeDatabase reports failure, the reference is kept. HasOpenFile then stays true and
        // the file remains usable.
        if (currentQbaseFile.closeDatabase())
          currentQbaseFile = null;
        else
          throw new ApplicationException("Failed to close Qbase file!");
      }
    }

    public MemoryStream GetStream()
    {
      lock (threadLock)
      {
        // The whole open file is written into a new MemoryStream passed by ref, and whatever
        // stream that variable holds afterwards is returned. With no open file, currentQbaseFile
        // is null and the call throws.
        MemoryStream qpdStream = new MemoryStream();
        currentQbaseFile.writeStreamBuffer(ref qpdStream);
        return qpdStream;
      }
    }
    #endregion

    #region Read ID's

    /// <summary>
    /// Passes empty strings as operator and value. These reach setFilter only when attrId is given.
    /// </summary>
    public Dictionary<string, uint> ReadAllIDs(uint? classID = null, short? attrId = null)
    {
      return ReadAllIDs<string>(classID, attrId, string.Empty, string.Empty);
    }

    /// <summary>
    /// Collects record ids, each mapped to the class it was found in, optionally narrowed by one
    /// attribute filter. Filters are reset first so conditions from an earlier call do not carry
    /// over, and the filter is set before fetchFirstMember so the member walk sees it. Example:
    /// ReadAllIDs&lt;double&gt;(5, 12, "GT", 2.5) walks class 5 with a GT 2.5 filter on attribute
    /// 12 and maps every returned id to 5.
    /// </summary>
    public Dictionary<string, uint> ReadAllIDs<T>(uint? classId = null, short? attrId = null, string compareOperator = null, T value = default) //(string EQ, GT, LT)
    {
      Dictionary<string, uint> ids = new Dictionary<string, uint>(); //[RecID, ClassID]
      lock (threadLock)
      {
        currentQbaseFile.resetFilters();

        if (attrId.HasValue)
        {
          // A null operator is turned into an empty string before it is handed to setFilter.
          if (compareOperator == null)
            compareOperator = String.Empty;

          Type type = typeof(T);

          // The switch matches on Type.Name, so only Int16, Int32, Single, Double and String reach
          // setFilter, and any other T, such as long or bool, throws NotSupportedException. The
          // dynamic cast picks the setFilter overload at run time from the value's actual type.
          switch (type.Name)
          {
            case nameof(Int16):
            case nameof(Int32):
            case nameof(Single):
            case nameof(Double):
            case nameof(String):
            case "short":
            case "int":
            case "float":
            case "double":
            case "string":
              currentQbaseFile.setFilter(attrId.Value, compareOperator, (dynamic)value);
              break;
            default:
              throw new NotSupportedException($"The type {type} is not supported.");
          }
        }

        // With a class id, only that class is walked. Without one, each class id returned by
        // ecid.GetClassIDs() is walked in turn with the same filter.
        if (classId.HasValue)
        {
          uint currClassID = classId.Value;
          // fetchFirstMember and fetchNextMember act as a cursor over the members of the class.
          // getObjId reads the id of the member under the cursor, so it must be called between the
          // two fetches.
          bool hasMore = currentQbaseFile.fetchFirstMember(currClassID);
          while (hasMore)
          {
            string id = string.Empty;
            // The id is returned through the ref argument, replacing the empty string it starts
            // with.
            currentQbaseFile.getObjId(ref id);
            // Record ids are unique within a class, so Add never meets a duplicate here.
            ids.Add(id, currClassID);
            hasMore = currentQbaseFile.fetchNextMember();
          }
        }
        else
        {
          foreach (uint currClassID in ecid.GetClassIDs())
          {
            bool hasMore = currentQbaseFile.fetchFirstMember(currClassID);
            while (hasMore)
            {
              string id = string.Empty;
              currentQbaseFile.getObjId(ref id);
              // An id held in two classes is listed with the first class that holds it.
              if (!ids.ContainsKey(id))
                ids.Add(id, currClassID);
              hasMore = currentQbaseFile.fetchNextMember();
            }
          }
        }
      }
      return ids;
    }
    #endregion

    #region Group CRUD
    /// <summary>
    /// A null group throws ArgumentNullException. Otherwise the check runs through HasEntry with
    /// the group's ClassID and ID.
    /// </summary>
    public bool HasGroup(Group group)
    {
      if (group == null)
        throw new ArgumentNullException(nameof(group));

      return HasEntry(group.ClassID, group.ID);
    }

    /// <summary>
    /// Looks a record up by its numeric id, using the uint overload of existRec.
    /// </summary>
    public bool HasGroup(uint classID, uint id)
    {
      lock (threadLock)
      {
        return currentQbaseFile.existRec(classID, id);
      }
    }

    /// <summary>
    /// A null entry throws ArgumentNullException instead of returning false.
    /// </summary>
    public bool HasEntry(Entry entry)
    {
      if (entry == null)
        throw new ArgumentNullException(nameof(entry));

      return HasEntry(entry.ClassID, entry.ID);
    }

    /// <summary>
    /// Looks a record up by its string id. SetEntry uses this to choose between creating and
    /// fetching the record, and ChangeId uses it to reject a taken id.
    /// </summary>
    public bool HasEntry(uint classID, string id)
    {
      lock (threadLock)
      {
        return currentQbaseFile.existRec(classID, id);
      }
    }

    /// <summary>
    /// A class id of 0 or an empty id returns false without touching the file. Otherwise the result
    /// of deleteRec is returned unchanged.
    /// </summary>
    public bool RemoveEntry(uint classID, string id)
    {
      if (classID > 0 && !string.IsNullOrEmpty(id))
      {
        lock (threadLock)
        {
          return currentQbaseFile.deleteRec(classID, id);
        }
      }
      return false;
    }

    /// <summary>
    /// Returns a group with the given class and id. Only the group properties are set.
    /// To retrieve also the contents of a group, use additional calls to GetEntry().
    /// </summary>
    /// <param name="classID"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public Group GetGroup(uint classID, uint id)
    {
      lock (threadLock)
      {
        // The numeric id is turned into the string record id by Group.FormatID before fetching. A
        // missing record yields null rather than an exception.
        if (!SetActiveRecord(classID, Group.FormatID(id)))
          return null;

        Group group = new Group(classID, (int) id);
        // If the Group constructor does not keep the number it was given, this throws instead of
        // returning a group with a different id.
        if (group.IDNumber != id)
          throw new ApplicationException("Failed to set the ID number for group!");
        // overwriteExisting is true, so every stored attribute is copied into the group, replacing
        // any value the constructor already set.
        FillEntryWithActive(group, true);
        return group;
      }
    }

    /// <summary>
    /// Returns an entry with the given class and id.
    /// </summary>
    /// <param name="classID"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public Entry GetEntry(uint classID, string id)
    {
      lock (threadLock)
      {
        // A missing record returns null. Otherwise the fetched record stays active while its
        // attributes are copied.
        if (!SetActiveRecord(classID, id))
          return null;

        // The entry starts with only its class and id. Every attribute comes from the active
        // record in the next call.
        Entry entry = new Entry(classID, id);

        FillEntryWithActive(entry, true);
        return entry;
      }
    }

    /// <summary>
    /// Copies the attributes of the currently active record into entry and returns it, so callers
    /// must select the record first. For each attribute, the data type and member size decide the
    /// getter: a member size above 1 means an array of exactly that many elements, otherwise one
    /// value is read. A getter that reports failure throws NullReferenceException naming the
    /// attribute and type. null is returned only when no attribute iterator is available.
    /// </summary>
    private Entry FillEntryWithActive(Entry entry, bool overwriteExisting = false, bool ignoreValue = false)
    {
      lock (threadLock)
      {
        CQbAttributeIterator attIterator = null;
        if (!currentQbaseFile.getAttributeIterator(ref attIterator))
          return null;

        var attCount = attIterator.nmbOfAttributes();
        for (int i = 0; i < attCount; i++)
        {
          short attId = 0;
          if (attIterator.getAttIdAt(i, ref attId))
          {
            // When overwriteExisting is false, an attribute the entry already holds is left
            // untouched, so in-memory values win over stored ones.
            if (overwriteExisting || !entry.HasAttribute(attId))
            {
              qbDatatypeId dataTypeId = 0;
              short subType = 0;
              short memberSize = 0;
              if (attIterator.getAttInfoAt(i, ref attId, ref dataTypeId, ref subType, ref memberSize))
              {
                if (ignoreValue)
                    entry.AddAttribute(attId, GetType(attId, dataTypeId));
                // Void, enum, bitmap and list types fall through empty cases, so the entry gets no
                // value for them.
                switch (dataTypeId)
                {
                  case qbDatatypeId.qbVOID:
                    break;
                  case qbDatatypeId.qbSTRENUMID:
                    break;
                  case qbDatatypeId.qbSTENUMID:
                    break;
                  case qbDatatypeId.qbLISTCMP:
                    break;
                  case qbDatatypeId.qbENUM:
                    break;
                  case qbDatatypeId.qbBITMAP:
                    break;
                  case qbDatatypeId.qbSTRUCT:
                    // Attribute 1604, when reported as a struct, jumps to the string branch, which
                    // reads that id as a string array.
                    if (attId == 1604)
                      goto case qbDatatypeId.qbSTRING;
                    // Example: a member size of 3 reads the struct through getStructArray, while a
                    // size of 1 or less reads a single struct through getStruct.
                    bool structIsArray = memberSize > 1;
                    // This part gets the System.Type of either the element or the array.
                    // Qbase.CQbaseFile.getStructArray(int, Type), where type is the element type.
                    // Qbase.CQbaseFile.getStruct(int, Type), where type is the array type.
                    Type type = eaid.TryGetComplexTypeForAttribute(attId, false);
                    object structValue = structIsArray
                      ? currentQbaseFile.getStructArray(attId, type)
                      : currentQbaseFile.getStruct(attId, type);
                    // This part gets the type for GenericAttribute<UNKNOWN> since,
                    // in the case of an array, getStructArray returns Array - not Array<T>.
                    type = eaid.TryGetComplexTypeForAttribute(attId, structIsArray);
                    entry.SetAttribute(attId, structValue, type);
                    break;
                  case qbDatatypeId.qbREAL64:
                    // Example: a member size of 4 allocates double[4] and fills it with
                    // getDoubleArray, while a size of 1 or 0 reads one double with getDouble.
                    if (memberSize > 1)
                    {
                      double[] values = new double[memberSize];
                      if (currentQbaseFile.getDoubleArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=double[]");
                    }
                    else
                    {
                      double value = 0;
                      if (currentQbaseFile.getDouble(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=double");
                    }
                    break;
                  case qbDatatypeId.qbREAL32:
                    if (memberSize > 1)
                    {
                      float[] values = new float[memberSize];
                      if (currentQbaseFile.getFloatArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=float[]");
                    }
                    else
                    {
                      float value = 0;
                      if (currentQbaseFile.getFloat(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=float");
                    }
                    break;
                  // INT32 attributes come through getLong and getLongArray, which hand back 32-bit
                  // int values here.
                  case qbDatatypeId.qbINT32:
                    if (memberSize > 1)
                    {
                      int[] values = new int[memberSize];
                      if (currentQbaseFile.getLongArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=int[]");
                    }
                    else
                    {
                      int value = 0;
                      if (currentQbaseFile.getLong(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=int");
                    }
                    break;
                  case qbDatatypeId.qbINT16:
                    if (memberSize > 1)
                    {
                      short[] values = new short[memberSize];
                      if (currentQbaseFile.getShortArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=short[]");
                    }
                    else
                    {
                      short value = 0;
                      if (currentQbaseFile.getShort(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=short");
                    }
                    break;
                  // CHAR attributes are delivered as byte or byte[], not as char or string.
                  case qbDatatypeId.qbCHAR:
                    if (memberSize > 1)
                    {
                      byte[] values = new byte[memberSize];
                      if (currentQbaseFile.getByteArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=byte[]");
                    }
                    else
                    {
                      byte value = 0;
                      if (currentQbaseFile.getByte(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=byte");
                    }
                    break;
                  case qbDatatypeId.qbSTRING:
                    // Attribute 1604 is always read as string[], whether it reported qbSTRING or
                    // arrived through the jump from qbSTRUCT. Every other string attribute is read
                    // as one string.
                    if (attId == 1604)
                    {
                      string[] values = null;
                      if (currentQbaseFile.getStrArray(attId, ref values))
                        entry.SetAttribute(attId, values);
                      else
                        throw new NullReferenceException($"attrId={attId} type=string[]");
                    }
                    else
                    {
                      string value = null;
                      if (currentQbaseFile.getStr(attId, ref value))
                        entry.SetAttribute(attId, value);
                      else
                        throw new NullReferenceException($"attrId={attId} type=string");
                    }
                    break;
                }
              }
            }
          }
        }
        return entry;
      }
    }

    /// <summary>
    /// Returns all attributes, that are available in the active record, but are not as a ProductAttribute
    /// </summary>
    /// <returns></returns>
    private List<short> GetRemovedAttributes(Entry entry)
    {
      lock (threadLock)
      {
        List<short> removedAttributes = new List<short>();
        CQbAttributeIterator attIterator = null;
        if (!currentQbaseFile.getAttributeIterator(ref attIterator))
          return null;

        var attCount = attIterator.nmbOfAttributes();
        for (int i = 0; i < attCount; i++)
        {
          short attId = 0;
          if (attIterator.getAttIdAt(i, ref attId))
          {
            qbDatatypeId dataTypeId = 0;
            short subType = 0;
            short memberSize = 0;
            if (attIterator.getAttInfoAt(i, ref attId, ref dataTypeId, ref subType, ref memberSize))
            {
              if (!entry.HasAttribute(attId))
              {
                //Object is old and was created from new SubGroup. Let it deleted
                if (dataTypeId == qbDatatypeId.qbSTRUCT)
                  continue;
                removedAttributes.Add(attId);
              }
            }
          }
        }
        return removedAttributes;
      }
    }
    /// <summary>
    /// Sets entry properties in datamodel
    /// </summary>
    /// <param name="entry"></param>
    /// <returns></returns>
    public bool SetEntry(Entry entry)
    {
      lock (threadLock)
      {
        // createRec leaves the new record active, and fetchEqualRec activates an existing one, so
        // both paths end with the entry's record active.
        if (!HasEntry(entry.ClassID, entry.ID))
        {
          if (!CreateActiveRecord(entry.ClassID, entry.ID))
            return false;
        }
        else
        {
          if (!SetActiveRecord(entry.ClassID, entry.ID))
            return false;
        }
        bool succ = true;
        var removedAttributes = GetRemovedAttributes(entry);

        //Remove all attributes, that are not available any more.
        foreach (var attId in removedAttributes)
        {
          // A failed removal marks the result false but the loop goes on, so every stale attribute
          // is still attempted.
          if(!RemovePropertyFromActiveRecord(attId))
            succ = false;
        }

        foreach (ProductAttribute attr in entry.GetAttributes())
        {
          //Value is not set. Delete it maybe. 
          if (attr.IsValueSet)
            succ &= SetPropertyToActiveRecord(attr);
          else
            succ &= RemovePropertyFromActiveRecord(attr.AttributeID);
        }

        // saveRec runs only when every removal and write succeeded. Otherwise false is returned
        // without saving.
        if (succ)
          succ &= currentQbaseFile.saveRec();
        return succ;
      }
    }

    /// <summary>
    /// Change the recordId of an entry. In any case, the entry will also be saved.
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="currentRecordId"></param>
    /// <param name="newRecordId"></param>
    /// <returns></returns>
    public bool ChangeId(uint classId, string currentRecordId, string newRecordId)
    {
      lock (threadLock)
      {
        // The check for the new id runs first, so an existing record is never overwritten by the
        // rename.
        if (HasEntry(classId, newRecordId))
          return false;
        if (!SetActiveRecord(classId, currentRecordId))
          return false;
        if (!currentQbaseFile.setObjId(newRecordId))
          return false;

        return currentQbaseFile.saveRec();
      }
    }

    /// <summary>
    /// createRec with a numeric id is followed by a fetch, so the new record is active when true is
    /// returned.
    /// </summary>
    private bool CreateActiveRecord(uint classId, uint recordId)
    {
      lock (threadLock)
      {
        if (currentQbaseFile.createRec(classId, recordId))
          return SetActiveRecord(classId, recordId);
        return false;
      }
    }

    private bool CreateActiveRecord(uint classId, string recordId)
    {
      lock (threadLock)
      {
        //qbase automatically sets the newly created record as active.
        return currentQbaseFile.createRec(classId, recordId);
      }
    }

    /// <summary>
    /// fetchEqualRec both checks that the record exists and makes it the active one, returning
    /// false when there is no such record.
    /// </summary>
    private bool SetActiveRecord(uint classId, uint recordId)
    {
      lock (threadLock)
      {
        return currentQbaseFile.fetchEqualRec(classId, recordId);
      }
    }

    private bool SetActiveRecord(uint classId, string recordId)
    {
      lock (threadLock)
      {
        return currentQbaseFile.fetchEqualRec(classId, recordId);
      }
    }
    #endregion

    #region Property CRUD
    /// <summary>
    /// Returns null when the record is missing, when type is null, or when the attribute could not
    /// be read.
    /// </summary>
    public ProductAttribute GetProperty(uint classId, string id, short attrId, Type type)
    {
      lock (threadLock)
      {
        if (!SetActiveRecord(classId, id))
          return null;
        return GetPropertyFromActiveRecord(attrId, type);
      }
    }

    /// <summary>
    /// Reads one attribute of the active record as the requested CLR type and wraps it in a
    /// ProductAttribute named through eaid.GetMCName. Types without their own Qbase getter are read
    /// through another width and converted: long, uint and ulong through the 32-bit getLong, ushort
    /// through getShort, decimal through getDouble. In every branch, a failed read makes the method
    /// return null instead of an attribute holding a default.
    /// </summary>
    private ProductAttribute GetPropertyFromActiveRecord(short attrId, Type type)
    {
      if (type == null)
        return null;

      bool retrievedValue;
      // The attribute and its name are built before the read, even when the read later fails and
      // the attribute is discarded.
      ProductAttribute prodAttr = new ProductAttribute(attrId, eaid.GetMCName(attrId));

      lock (threadLock)
      {
        // The value is set on the attribute even when the getter fails. The retrievedValue check
        // at the end then drops the attribute.
        if (type.IsSimpleTypeInQpd())
        {
          switch (type.Name)
          {
            case nameof(Byte):
            case "byte":
              byte byteV = 0;
              retrievedValue = currentQbaseFile.getByte(attrId, ref byteV);
              prodAttr.SetValue(byteV);
              break;
            case nameof(Int16):
            case "short":
              short shortV = 0;
              retrievedValue = currentQbaseFile.getShort(attrId, ref shortV);
              prodAttr.SetValue(shortV);
              break;
            case nameof(Int32):
            case "int":
              int intV = 0;
              retrievedValue = currentQbaseFile.getLong(attrId, ref intV);
              prodAttr.SetValue(intV);
              break;
            case nameof(Int64):
            case "long":
              long longV = 0;
              var tmpIntV = 0;
              // long values are read as 32-bit int and widened, so the result always lies in the
              // int range.
              retrievedValue = currentQbaseFile.getLong(attrId, ref tmpIntV);
              longV = tmpIntV;
              prodAttr.SetValue(longV);
              break;
            case nameof(UInt16):
            case "ushort":
              ushort ushortV = 0;
              short tmpShortV = 0;
              retrievedValue = currentQbaseFile.getShort(attrId, ref tmpShortV);
              // Example: a stored short of -1 casts to ushort 65535, the value that
              // SetPropertyToActiveRecord writes as (short)65535.
              ushortV = (ushort)tmpShortV;
              prodAttr.SetValue(ushortV);
              break;
            case nameof(UInt32):
            case "uint":
              uint uintV = 0;
              var tmpuintV = 0;
              retrievedValue = currentQbaseFile.getLong(attrId, ref tmpuintV);
              // Example: a stored int of -294967296 casts back to uint 4000000000, reversing the
              // (int) cast used when writing.
              uintV = (uint)tmpuintV;
              prodAttr.SetValue(uintV);
              break;
            case nameof(UInt64):
            case "ulong":
              ulong ulongV = 0;
              int tmpUIntV = 0;
              retrievedValue = currentQbaseFile.getLong(attrId, ref tmpUIntV);
              ulongV = (ulong)tmpUIntV;
              prodAttr.SetValue(ulongV);
              break;
            case nameof(Single):
            case "float":
              float floatV = 0;
              retrievedValue = currentQbaseFile.getFloat(attrId, ref floatV);
              prodAttr.SetValue(floatV);
              break;
            case nameof(Double):
            case "double":
              double doubleV = 0;
              retrievedValue = currentQbaseFile.getDouble(attrId, ref doubleV);
              prodAttr.SetValue(doubleV);
              break;
            case nameof(Decimal):
            case "decimal":
              decimal decimalV = 0;
              double tmpDoubleV = 0;
              retrievedValue = currentQbaseFile.getDouble(attrId, ref tmpDoubleV);
              // decimal values are read as double and converted with an explicit cast.
              decimalV = (decimal)tmpDoubleV;
              prodAttr.SetValue(decimalV);
              break;
            case nameof(String):
            case "string":
              string stringV = null;
              // A string counts as read only when the getter succeeds and hands back a non-null
              // value.
              retrievedValue = currentQbaseFile.getStr(attrId, ref stringV) && stringV != null;
              prodAttr.SetValue(stringV);
              break;
            default:
              retrievedValue = false;
              break;
          }
        }
        else if (type.IsArrayInQpd())
        {
          // Arrays are dispatched on the element type reported by GetElementTypeInQpd, not on the
          // array type itself.
          switch (type.GetElementTypeInQpd().Name)
          {
            // A char array is stored as one string and split back into chars with ToCharArray. A
            // missing string gives a null char[] and a failed read.
            case nameof(Char):
            case "char":
              string charStringV = null;
              retrievedValue = currentQbaseFile.getStr(attrId, ref charStringV) && charStringV != null;
              if (charStringV != null)
                prodAttr.SetValue(charStringV.ToCharArray());
              else prodAttr.SetValue<char[]>(null);
              break;
            case nameof(Byte):
            case "byte":
              byte[] byteV = null;
              retrievedValue = currentQbaseFile.getByteArray(attrId, ref byteV) && byteV != null;
              prodAttr.SetValue(byteV);
              break;
            case nameof(Int16):
            case "short":
              short[] shortV = null;
              retrievedValue = currentQbaseFile.getShortArray(attrId, ref shortV) && shortV != null;
              prodAttr.SetValue(shortV);
              break;
            case nameof(Int32):
            case "int":
              int[] intV = null;
              retrievedValue = currentQbaseFile.getLongArray(attrId, ref intV) && intV != null;
              prodAttr.SetValue(intV);
              break;
            case nameof(Int64):
            case "long":
              long[] longV = null;
              int[] tmpintV = null;
              retrievedValue = currentQbaseFile.getLongArray(attrId, ref tmpintV) && tmpintV != null;
              // The widened array cases convert only an array that was read, so an absent
              // attribute gives null.
              if (retrievedValue)
                longV = Array.ConvertAll(tmpintV, iv => (long)iv);
              prodAttr.SetValue(longV);
              break;
            case nameof(UInt16):
            case "ushort":
              ushort[] ushortV = null;
              short[] tmpUShortV = null;
              retrievedValue = currentQbaseFile.getShortArray(attrId, ref tmpUShortV) && tmpUShortV != null;
              if (retrievedValue)
                ushortV = Array.ConvertAll(tmpUShortV, iv => (ushort)iv);
              prodAttr.SetValue(ushortV);
              break;
            case nameof(UInt32):
            case "uint":
              uint[] uintV = null;
              int[] tmpUIntV = null;
              retrievedValue = currentQbaseFile.getLongArray(attrId, ref tmpUIntV) && tmpUIntV != null;
              if (retrievedValue)
                uintV = Array.ConvertAll(tmpUIntV, iv => (uint)iv);
              prodAttr.SetValue(uintV);
              break;
            case nameof(UInt64):
            case "ulong":
              ulong[] ulongV = null;
              int[] tmpIntV = null;
              retrievedValue = currentQbaseFile.getLongArray(attrId, ref tmpIntV) && tmpIntV != null;
              if (retrievedValue)
                ulongV = Array.ConvertAll(tmpIntV, ulv => (ulong)ulv);
              prodAttr.SetValue(ulongV);
              break;
            case nameof(Single):
            case "float":
              float[] floatV = null;
              retrievedValue = currentQbaseFile.getFloatArray(attrId, ref floatV) && floatV != null;
              prodAttr.SetValue(floatV);
              break;
            case nameof(Double):
            case "double":
              double[] doubleV = null;
              retrievedValue = currentQbaseFile.getDoubleArray(attrId, ref doubleV) && doubleV != null;
              prodAttr.SetValue(doubleV);
              break;
            case nameof(Decimal):
            case "decimal":
              decimal[] decimalV = null;
              double[] tmpDoubleV = null;
              retrievedValue = currentQbaseFile.getDoubleArray(attrId, ref tmpDoubleV) && tmpDoubleV != null;
              if (retrievedValue)
                decimalV = Array.ConvertAll(tmpDoubleV, dv => (decimal)dv);
              prodAttr.SetValue(decimalV);
              break;
            case nameof(String):
            case "string":
              string[] stringV = null;
              retrievedValue = currentQbaseFile.getStrArray(attrId, ref stringV) && stringV != null;
              prodAttr.SetValue(stringV);
              break;
            case nameof(Object):
            case "object":
            // Any other element type is read as a struct array, using the element type from
            // eaid.TryGetComplexTypeForAttribute, and is stored on the attribute with the
            // requested array type. A null array counts as not read.
            default:
                Type t = eaid.TryGetComplexTypeForAttribute(attrId, false);
              Array objV = currentQbaseFile.getStructArray(attrId, t);
              retrievedValue = objV != null;
              prodAttr.SetValue(objV, type);
              break;
          }
        }
        else if (type.IsComplexTypeInQpd())
        {
          // Complex types are read with getStruct using the requested type itself. A null result
          // counts as not read.
          object complexV = currentQbaseFile.getStruct(attrId, type);
          retrievedValue = complexV != null;
          prodAttr.SetValue(complexV, type);
        }
        else throw new NotSupportedException($"Type {type.Name} is not supported.");
      }

      // This single check covers every branch, including simple values whose default was already
      // set on the attribute.
      if (!retrievedValue)
        prodAttr = null;
      return prodAttr;
    }

    /// <summary>
    /// Writes one attribute on the record and saves it. A missing record or a failed write returns
    /// false without calling saveRec.
    /// </summary>
    public bool SetProperty(uint classId, string id, ProductAttribute prodAttr)
    {
      lock (threadLock)
      {
        if (!SetActiveRecord(classId, id))
          return false;

        if(!SetPropertyToActiveRecord(prodAttr))
          return false;

        return currentQbaseFile.saveRec();
      }
    }

    /// <summary>
    /// Every attribute is attempted because &amp;= on bool evaluates its right side each time, and
    /// saveRec is called even after a failed write. Example: with three attributes where the second
    /// fails, the first and third are written, the record is saved, and false is returned.
    /// </summary>
    public bool SetProperties(uint classID, string id, List<ProductAttribute> attributes)
    {
      lock (threadLock)
      {
        if (!SetActiveRecord(classID, id))
          return false;

        bool success = true;
        foreach (ProductAttribute attr in attributes)
        {
          success &= SetPropertyToActiveRecord(attr);
        }

        success &= currentQbaseFile.saveRec();
        return success;
      }
    }

    /// <summary>
    /// Writes one attribute to the active record without saving, so callers follow up with saveRec.
    /// The branch follows the attribute's own IsSimpleType, IsArray and IsComplexType flags. Types
    /// without their own setter are cast to a stored width: long, uint and ulong to int, ushort to
    /// short, decimal to double. A null Type returns false, and a simple or overall type outside
    /// the cases throws NotSupportedException.
    /// </summary>
    private bool SetPropertyToActiveRecord(ProductAttribute prodAttr)
    {
      if (prodAttr.Type == null)
        return false;

      lock (threadLock)
      {
        if (prodAttr.IsSimpleType)
        {
          switch (prodAttr.Type.Name)
          {
            case nameof(Byte):
            case "byte":
              return currentQbaseFile.setByte(prodAttr.AttributeID, prodAttr.GetValue<byte>());
            case nameof(Int16):
            case "short":
              return currentQbaseFile.setShort(prodAttr.AttributeID, prodAttr.GetValue<short>());
            case nameof(Int32):
            case "int":
              return currentQbaseFile.setLong(prodAttr.AttributeID, prodAttr.GetValue<int>());
            case nameof(Int64):
            case "long":
              // Example: a long of 5 is stored as int 5. The cast is unchecked, so only the low 32
              // bits are written.
              return currentQbaseFile.setLong(prodAttr.AttributeID, (int)prodAttr.GetValue<long>());
            case nameof(UInt16):
            case "ushort":
              // Example: ushort 65535 is stored as short -1 by the bit-preserving unchecked cast,
              // and GetPropertyFromActiveRecord casts it back to 65535.
              return currentQbaseFile.setShort(prodAttr.AttributeID, (short)prodAttr.GetValue<ushort>());
            case nameof(UInt32):
            case "uint":
              // Example: uint 4000000000 is written as int -294967296, using the same
              // bit-preserving cast that the read path reverses.
              return currentQbaseFile.setLong(prodAttr.AttributeID, (int)prodAttr.GetValue<uint>());
            case nameof(UInt64):
            case "ulong":
              return currentQbaseFile.setLong(prodAttr.AttributeID, (int)prodAttr.GetValue<ulong>());
            case nameof(Single):
            case "float":
              return currentQbaseFile.setFloat(prodAttr.AttributeID, prodAttr.GetValue<float>());
            case nameof(Double):
            case "double":
              return currentQbaseFile.setDouble(prodAttr.AttributeID, prodAttr.GetValue<double>());
            case nameof(Decimal):
            case "decimal":
              // decimal values are stored through setDouble after an explicit conversion to
              // double.
              return currentQbaseFile.setDouble(prodAttr.AttributeID, (double)prodAttr.GetValue<decimal>());
            case nameof(String):
            case "string":
              return currentQbaseFile.setStr(prodAttr.AttributeID, prodAttr.GetValue<string>());
            default:
              throw new NotSupportedException($"Unsupported primitive or value type (attrId={prodAttr.AttributeID} type={prodAttr.Type})");
          }
        }
        else if (prodAttr.IsArray)
        {
          // Arrays whose element type has no setter of its own are converted element by element
          // with Array.ConvertAll into a new array of the stored width before writing.
          switch (prodAttr.ElementType.Name)
          {
            case nameof(Byte):
            case "byte":
              return currentQbaseFile.setByteArray(prodAttr.AttributeID, prodAttr.GetValue<byte[]>());
            case nameof(Int16):
            case "short":
              return currentQbaseFile.setShortArray(prodAttr.AttributeID, prodAttr.GetValue<short[]>());
            case nameof(Int32):
            case "int":
              return currentQbaseFile.setLongArray(prodAttr.AttributeID, prodAttr.GetValue<int[]>());
            case nameof(Int64):
            case "long":
              return currentQbaseFile.setLongArray(prodAttr.AttributeID, Array.ConvertAll(prodAttr.GetValue<long[]>(), lv => (int)lv));
            case nameof(UInt16):
            case "ushort":
              return currentQbaseFile.setShortArray(prodAttr.AttributeID, Array.ConvertAll(prodAttr.GetValue<ushort[]>(), lv => (short)lv));
            case nameof(UInt32):
            case "uint":
              return currentQbaseFile.setLongArray(prodAttr.AttributeID, Array.ConvertAll(prodAttr.GetValue<uint[]>(), lv => (int)lv));
            case nameof(UInt64):
            case "ulong":
              return currentQbaseFile.setLongArray(prodAttr.AttributeID, Array.ConvertAll(prodAttr.GetValue<ulong[]>(), lv => (int)lv));
            case nameof(Single):
            case "float":
              return currentQbaseFile.setFloatArray(prodAttr.AttributeID, prodAttr.GetValue<float[]>());
            case nameof(Double):
            case "double":
              return currentQbaseFile.setDoubleArray(prodAttr.AttributeID, prodAttr.GetValue<double[]>());
            case nameof(Decimal):
            case "decimal":
              return currentQbaseFile.setDoubleArray(prodAttr.AttributeID, Array.ConvertAll(prodAttr.GetValue<decimal[]>(), (decimal lv) => (double)lv));
            case nameof(String):
            case "string":
              return currentQbaseFile.setStrArray(prodAttr.AttributeID, prodAttr.GetValue<string[]>());
            case nameof(Object):
            case "object":
            // Any other element type, object included, is written as a struct array.
            default:
              return currentQbaseFile.setStructArray(prodAttr.AttributeID, prodAttr.GetValue<object[]>());
          }
        }
        else if (prodAttr.IsComplexType)
        {
          // A complex value is written as one struct, taken from the attribute as object.
          return currentQbaseFile.setStruct(prodAttr.AttributeID, prodAttr.GetValue<object>());
        }
        else throw new NotSupportedException($"Unsupported type (attrId={prodAttr.AttributeID} type={prodAttr.Type})");
      }
    }

    /// <param name="classId"></param>
    /// <param name="id"></param>
    /// <param name="attrIds">List of qpd attribute ids to remove.</param>
    /// <returns></returns>
    public bool RemoveProperties(uint classId, string id, ICollection<short> attrIds)
    {
      lock (threadLock)
      {
        if (!SetActiveRecord(classId, id))
          return false;
        foreach (short attrId in attrIds)
        {
          if(!RemovePropertyFromActiveRecord(attrId))
            return false;
        }
        
        return currentQbaseFile.saveRec();
      }
    }

    /// <summary>
    /// Remove a single property.
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="id"></param>
    /// <param name="attrId"></param>
    /// <returns></returns>
    public bool RemoveProperty(uint classId, string id, short attrId)
    {
      lock (threadLock)
      {
        if (!SetActiveRecord(classId, id))
          return false;
        
        bool success = RemovePropertyFromActiveRecord(attrId);
        if(success)
          success = currentQbaseFile.saveRec();

        return success;
      }
    }

    /// <summary>
    /// Removes one attribute from the active record without saving. When removeAttribute reports
    /// failure, the record's attribute list is scanned: if the id is still there, the removal
    /// failed, otherwise it counts as success. Example: removing 40 from a record holding 10 and 20
    /// fails in removeAttribute, the scan finds no 40, and true is returned.
    /// </summary>
    private bool RemovePropertyFromActiveRecord(short attrId)
    {
      lock (threadLock)
      {
        //qbase does not indicate, if a property was not defined at all,
        //so we always return a success, if there was no error.
        bool success = true;

        if (!currentQbaseFile.removeAttribute(attrId))
        {
          CQbAttributeIterator iter = new CQbAttributeIterator();
          // If no iterator can be obtained, the failure from removeAttribute stands and false is
          // returned.
          success = currentQbaseFile.getAttributeIterator(ref iter);

          if (success)
          {
            int itI = 0;
            short lattrId = 0;
            // The scan stops at the first index that getAttIdAt rejects or at an id of 0 or below.
            while (iter.getAttIdAt(itI++, ref lattrId) && lattrId > 0)
            {
              if (lattrId == attrId)
              {
                success = false;
                break;
              }
            }
          }
        }
        return success;
      }
    }

    /// <summary>
    /// Copies one attribute value from a source record to a target record, choosing the primitive,
    /// array or struct path from type. A class id of 0 or an empty id on either side returns false,
    /// as does a type matching none of the three kinds. The copy ends with the set call on the
    /// active target record and issues no saveRec.
    /// </summary>
    public bool CopyProperty(uint fromClass, string fromID, uint toClass, string toID, short attID, Type type)
    {
      if (fromClass > 0 && !string.IsNullOrEmpty(fromID) && toClass > 0 && !string.IsNullOrEmpty(toID))
      {
        lock (threadLock)
        {
          if (type.IsSimpleTypeInQpd())
          {
            return CopyPrimitive(fromClass, fromID, toClass, toID, attID, type);
          }
          else if (type.IsArrayInQpd())
          {
            return CopyArray(fromClass, fromID, toClass, toID, attID, type);
          }
          else if (type.IsComplexTypeInQpd())
          {
            return CopyObject(fromClass, fromID, toClass, toID, attID, type);
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Makes the source record active, reads the value, then switches the active record to the
    /// target and writes the value there. This order matters because getters and setters act only
    /// on the active record. The &amp;&amp; chain stops at the first failure, so a failed read
    /// never activates the target. Types that share a stored width share a branch and copy the
    /// stored value unchanged, and char returns false.
    /// </summary>
    private bool CopyPrimitive(uint fromClass, string fromID, uint toClass, string toID, short attID, Type type)
    {
      if (!SetActiveRecord(fromClass, fromID))
        return false;

      switch (type.Name)
      {
        case nameof(Char):
        case "char":
          return false;
        case nameof(Byte):
        case "byte":
        {
          byte b = 0;
          return currentQbaseFile.getByte(attID, ref b)
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setByte(attID, b);
        }
        case nameof(Int16):
        case "short":
        case nameof(UInt16):
        case "ushort":
        {
          // short and ushort share this branch. The raw 16-bit value is copied without any signed
          // or unsigned conversion.
          short i = 0;
          return currentQbaseFile.getShort(attID, ref i)
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setShort(attID, i);
        }
        case nameof(Int32):
        case "int":
        case nameof(Int64):
        case "long":
        case nameof(UInt32):
        case "uint":
        case nameof(UInt64):
        case "ulong":
        {
          // int, long, uint and ulong all copy the stored 32-bit int as it is.
          int i = 0;
          return currentQbaseFile.getLong(attID, ref i)
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setLong(attID, i);
        }
        case nameof(Single):
        case "float":
        {
          float f = 0;
          return currentQbaseFile.getFloat(attID, ref f)
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setFloat(attID, f);
        }
        case nameof(Double):
        case "double":
        case nameof(Decimal):
        case "decimal":
        {
          // double and decimal both copy the stored double.
          double d = 0;
          return currentQbaseFile.getDouble(attID, ref d)
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setDouble(attID, d);
        }
        case nameof(String):
        case "string":
        {
          string s = null;
          return currentQbaseFile.getStr(attID, ref s)
            && s != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setStr(attID, s);
        }
        case nameof(Object):
        case "object":
        default:
        {
          // Any other type is read as a struct of exactly that type. A null result means there is
          // nothing to copy and returns false.
          object o = currentQbaseFile.getStruct(attID, type);
          return o != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setStruct(attID, o);
        }
      }
    }

    /// <summary>
    /// Follows the same source-then-target order as CopyPrimitive, choosing the array getter from
    /// the element type of type. Types sharing a stored width share a branch, and the array is
    /// copied as stored.
    /// </summary>
    private bool CopyArray(uint fromClass, string fromID, uint toClass, string toID, short attID, Type type)
    {
      if (!SetActiveRecord(fromClass, fromID))
        return false;

      type = type.GetElementType();
      // An element type with an empty name returns false before any read.
      if (string.IsNullOrEmpty(type.Name))
        return false;

      switch (type.Name)
      {
        case nameof(Char):
        case "char":
        {
          // A char array is stored as one string, so the string itself is copied, matching how
          // GetPropertyFromActiveRecord reads char arrays.
          string c = null;
          return currentQbaseFile.getStr(attID, ref c)
            && c != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setStr(attID, c);
        }
        case nameof(Byte):
        case "byte":
        {
          byte[] b = null;
          return currentQbaseFile.getByteArray(attID, ref b)
            && b != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setByteArray(attID, b);
        }
        case nameof(Int16):
        case "short":
        case nameof(UInt16):
        case "ushort":
        {
          short[] s = null;
          return currentQbaseFile.getShortArray(attID, ref s)
            && s != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setShortArray(attID, s);
        }
        case nameof(Int32):
        case "int":
        case nameof(Int64):
        case "long":
        case nameof(UInt32):
        case "uint":
        case nameof(UInt64):
        case "ulong":
        {
          int[] i = null;
          return currentQbaseFile.getLongArray(attID, ref i)
            && i != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setLongArray(attID, i);
        }
        case nameof(Single):
        case "float":
        {
          float[] f = null;
          return currentQbaseFile.getFloatArray(attID, ref f)
            && f != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setFloatArray(attID, f);
        }
        case nameof(Double):
        case "double":
        case nameof(Decimal):
        case "decimal":
        {
          double[] d = null;
          return currentQbaseFile.getDoubleArray(attID, ref d)
            && d != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setDoubleArray(attID, d);
        }
        case nameof(String):
        case "string":
        {
          string[] s = null;
          return currentQbaseFile.getStrArray(attID, ref s)
            && s != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setStrArray(attID, s);
        }
        case nameof(Object):
        case "object":
        default:
        {
          // Any other element type is copied as a struct array read with that element type.
          Array a = currentQbaseFile.getStructArray(attID, type);
          return a != null
            && SetActiveRecord(toClass, toID)
            && currentQbaseFile.setStructArray(attID, a);
        }
      }
    }

    /// <summary>
    /// Copies a string, or for any other type a struct. Both return false when the source value is
    /// missing or the target cannot be activated, by breaking to the final return.
    /// </summary>
    private bool CopyObject(uint fromClass, string fromID, uint toClass, string toID, short attID, Type type)
    {
      if (!SetActiveRecord(fromClass, fromID))
        return false;

      switch (type.Name)
      {
        case nameof(String):
        case "string":
        {
          string s = null;
          if (currentQbaseFile.getStr(attID, ref s)
            && s != null
            && SetActiveRecord(toClass, toID))
            return currentQbaseFile.setStr(attID, s);
          break;
        }
        case nameof(Object):
        case "object":
        default:
        {
          object o = currentQbaseFile.getStruct(attID, type);
          if (o != null
            && SetActiveRecord(toClass, toID))
            return currentQbaseFile.setStruct(attID, o);
          break;
        }
      }
      return false;
    }
    #endregion

    #region Conversion & API stuff
    /// <summary>
    /// Converts a part class id to the numeric Qbase class id through MagiQpdSrv.QpdSrv.
    /// GetPartClassID does the reverse, and neither needs an open file.
    /// </summary>
    public static uint GetClassID(partClassId pcid)
    {
      return MagiQpdSrv.QpdSrv.pcIdToQpdClassId(pcid);
    }

    public static partClassId GetPartClassID(uint cid)
    {
      return MagiQpdSrv.QpdSrv.qpdClassIdToPcId(cid);
    }

    /// <summary>
    /// Maps a Qbase data type to the CLR type that FillEntryWithActive reads it as: REAL64 to
    /// double, REAL32 to float, INT32 to int, INT16 to short, CHAR to byte, STRING to string. Void
    /// gives null. Struct, list and STENUMID throw NotSupportedException, and any other value, such
    /// as enum or bitmap, throws ArgumentOutOfRangeException.
    /// </summary>
    public static Type GetType(short key, qbDatatypeId dataType)
    {
      switch (dataType)
      {
        case qbDatatypeId.qbSTRUCT:
          throw new NotSupportedException();
        case qbDatatypeId.qbLISTCMP:
          throw new NotSupportedException();
        case qbDatatypeId.qbREAL64:
          return typeof(double);
        case qbDatatypeId.qbREAL32:
          return typeof(float);
        case qbDatatypeId.qbSTENUMID:
          throw new NotSupportedException();
        case qbDatatypeId.qbINT32:
          return typeof(int);
        case qbDatatypeId.qbINT16:
          return typeof(short);
        case qbDatatypeId.qbCHAR:
          return typeof(byte);
        case qbDatatypeId.qbSTRING:
          return typeof(string);
        case qbDatatypeId.qbVOID:
          return null;
        default:
          throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
      }
    }

    #endregion

  }
}
