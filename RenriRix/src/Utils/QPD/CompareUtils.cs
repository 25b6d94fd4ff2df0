using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenriRix.Utils.QPD
{
  public class CompareUtils
  {
    [ThreadStatic]
    private static List<object[]> pairsInProgress;

    public static bool AreEqual(object first, object second)
    {
      // Exactly one null makes the values unequal. Two nulls count as equal.
      bool firstIsNull = first == null;
      if (firstIsNull != (second == null))
        return false;
      if (firstIsNull & (second == null))
        return true;
      Type firstType = first.GetType();
      Type secondType = second.GetType();
      // Types must match exactly, so a base-class value and a derived-class value are never equal,
      // even with the same fields.
      bool equal = firstType.Equals(secondType) && firstIsNull == (second == null);
      // The != here compares references. If both arguments are the same instance, no further
      // checks run and the result is true.
      if (equal && !firstIsNull && first != second)
      {
        // Boxed primitives and strings are compared with Equals, so two separately boxed 5s are
        // equal.
        if (firstType.IsPrimitive || firstType == typeof (string))
          return first.Equals(second);
        bool isArray = firstType.IsArray;
        // Only generic types that are collections are compared by element.
        bool isCollection = firstType.IsGenericType && first is IEnumerable;
        if (isArray || isCollection)
        {
          Type elementType = null;
          if (isArray)
            elementType = firstType.GetElementType();
          // A collection with several type arguments, such as a dictionary, is compared by its
          // elements as objects.
          if (isCollection)
            elementType = firstType.GetGenericArguments().Length == 1 ? firstType.GetGenericArguments()[0] : typeof (object);
          // The element type is matched by its simple name. Each listed type uses the default
          // equality for that type.
          switch (elementType.Name)
          {
            case "Char":
              return Enumerable.SequenceEqual<char>((IEnumerable<char>) first, (IEnumerable<char>) second);
            case "Byte":
              return Enumerable.SequenceEqual<byte>((IEnumerable<byte>) first, (IEnumerable<byte>) second);
            case "Int16":
              return Enumerable.SequenceEqual<short>((IEnumerable<short>) first, (IEnumerable<short>) second);
            case "Int32":
              return Enumerable.SequenceEqual<int>((IEnumerable<int>) first, (IEnumerable<int>) second);
            case "Int64":
              return Enumerable.SequenceEqual<long>((IEnumerable<long>) first, (IEnumerable<long>) second);
            case "UInt16":
              return Enumerable.SequenceEqual<ushort>((IEnumerable<ushort>) first, (IEnumerable<ushort>) second);
            case "UInt32":
              return Enumerable.SequenceEqual<uint>((IEnumerable<uint>) first, (IEnumerable<uint>) second);
            case "UInt64":
              return Enumerable.SequenceEqual<ulong>((IEnumerable<ulong>) first, (IEnumerable<ulong>) second);
            case "Single":
              return Enumerable.SequenceEqual<float>((IEnumerable<float>) first, (IEnumerable<float>) second);
            case "Double":
              return Enumerable.SequenceEqual<double>((IEnumerable<double>) first, (IEnumerable<double>) second);
            case "Decimal":
              return Enumerable.SequenceEqual<Decimal>((IEnumerable<Decimal>) first, (IEnumerable<Decimal>) second);
            case "String":
              return Enumerable.SequenceEqual<string>((IEnumerable<string>) first, (IEnumerable<string>) second);
            default:
              // Other element types are copied into object arrays so they can be compared by
              // position. Order matters, so [1,2] and [2,1] differ.
              object[] firstElements = (first as IEnumerable).Cast<object>().ToArray<object>();
              object[] secondElements = (second as IEnumerable).Cast<object>().ToArray<object>();
              equal &= firstElements.Length == secondElements.Length;
              int index = 0;
              while (equal && index < firstElements.Length)
              {
                // Elements match when they are the same reference, or both are non-null and equal
                // by AreEqual, so inner collections are compared by element. A null paired with a
                // non-null element makes the collections unequal.
                equal &= firstElements[index] == secondElements[index] || firstElements[index] != null && secondElements[index] != null && CompareUtils.AreEqual(firstElements[index], secondElements[index]);
                ++index;
              }
              return equal;
          }
        }
        else
          equal &= CompareUtils.AreObjectsEqual(first, second);
      }
      return equal;
    }

    private static bool AreObjectsEqual(object source, object target)
    {
      if (source == target)
        return true;
      if (!source.GetType().Equals(target.GetType()))
        return false;
      if (source == null && target == null)
        return true;
      if (source == null || target == null)
        return false;
      // A pair already being compared further up counts as equal, so back references end the
      // recursion; any difference is still found where the pair is compared.
      List<object[]> pairs = CompareUtils.pairsInProgress = CompareUtils.pairsInProgress ?? new List<object[]>();
      if (pairs.Any<object[]>(pair => pair[0] == source && pair[1] == target))
        return true;
      pairs.Add(new object[] { source, target });
      BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      // Each field value goes back through AreEqual, so nested objects and collections are
      // compared recursively. Base classes are walked too, for their private fields.
      try
      {
        for (Type type = source.GetType(); type != null; type = type.BaseType)
          foreach (FieldInfo field in type.GetFields(bindingAttr))
          {
            object value1 = field.GetValue(source);
            object value2 = field.GetValue(target);
            if (!CompareUtils.AreEqual(value1, value2))
              return false;
          }
      }
      finally
      {
        pairs.RemoveAt(pairs.Count - 1);
      }
      return true;
    }
  }
}
