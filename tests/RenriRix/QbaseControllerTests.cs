/*
 * Tests QbaseController, which stores entries and groups with typed attributes, together with the
 * attribute and class id tables and CompareUtils.AreEqual. A controller given a new CQbaseFile
 * takes entries through SetEntry; its GetStream is opened by a second controller with
 * OpenQbaseFile, and that round trip checks the stored data. The AreEqual tests cover types,
 * order, nested and generic collections, private fields and cyclic object graphs, the last two
 * built from the Link and Item classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagiQpd;
using partClassId = MagiQpdSrv.partClassId;
using Qbase;
using RenriRix.Utils.QPD;
using RenriRix.Utils.QPD.Data;
using Xunit;

namespace DalneNex.Tests.RenriRix
{
    public class QbaseControllerTests
    {
        /// <summary>
        /// The class id used for most entries in these tests.
        /// </summary>
        private const uint Terminal = cid.AirTerminal;

        /// <summary>
        /// Builds a connection port size record, used as a single attribute value, inside arrays,
        /// and in the equality tests.
        /// </summary>
        private static CConnectionPortSizes Port(short number, double diameter)
        {
            return new CConnectionPortSizes { connectionNumber = number, diameter = diameter };
        }

        /// <summary>
        /// A node with a public forward link and a private back link. AreEqual must compare the
        /// private field to tell two chains apart, and a node appended to itself forms a cycle.
        /// </summary>
        private class Link
        {
            private Link back;
            public Link Next;

            /// <summary>
            /// Sets both links and returns the appended node.
            /// </summary>
            public Link Append(Link next)
            {
                Next = next;
                next.back = this;
                return next;
            }
        }

        private class Item : Link
        {
            public int Value;

            public Item(int value)
            {
                Value = value;
            }
        }

        [Fact]
        public void EntriesOfEveryKindAreSavedToAStreamAndReadBack()
        {
            // One attribute of each kind: numbers of several widths, a string, arrays of each
            // number type, a string array, a port record, and an array of port records.
            Entry entry = new Entry(Terminal, "P1");
            entry.SetAttribute(10, (byte)7);
            entry.SetAttribute(11, (short)-3);
            entry.SetAttribute(12, 123456);
            entry.SetAttribute(13, 1.5f);
            entry.SetAttribute(14, 2.25);
            entry.SetAttribute(aid.ProductCodeForHumanUsers, "AT-100");
            entry.SetAttribute(20, new byte[] { 1, 2 });
            entry.SetAttribute(21, new short[] { 3, 4 });
            entry.SetAttribute(22, new[] { 5, 6, 7 });
            entry.SetAttribute(23, new[] { 0.5f, 1.5f });
            entry.SetAttribute(24, new[] { 2.5, 3.5 });
            entry.SetAttribute(1604, new[] { "a", "b" });
            entry.SetAttribute(30, Port(1, 100));
            entry.SetAttribute(aid.ConnectionPortSizes, new[] { Port(1, 125), Port(2, 160) });
            QbaseController writer = new QbaseController(null, new CQbaseFile());
            // SetEntry returns true once the entry is stored in the writer's file.
            Assert.True(writer.SetEntry(entry));

            QbaseController reader = new QbaseController(null);
            // The reader has no file of its own and opens the stream the writer saved.
            reader.OpenQbaseFile(writer.GetStream());
            Entry read = reader.GetEntry(Terminal, "P1");

            Dictionary<short, ProductAttribute> readAttributes = read.GetAttributes().ToDictionary(a => a.AttributeID);
            // The attribute ids come back in the order they were set.
            Assert.Equal(entry.GetAttributes().Select(a => a.AttributeID), readAttributes.Keys);
            foreach (ProductAttribute written in entry.GetAttributes())
                Assert.True(CompareUtils.AreEqual(written.GetValue<object>(), readAttributes[written.AttributeID].GetValue<object>()), "attribute " + written.AttributeID);
            // A read attribute carries its name from the attribute table.
            Assert.Equal("ConnectionPortSizes", readAttributes[aid.ConnectionPortSizes].Name);

            // An attribute left without value is removed when the entry is saved again.
            read.SetAttribute(12, null);
            Assert.True(reader.SetEntry(read));
            // GetProperty returns null for an attribute the entry no longer has, while the other
            // attributes remain.
            Assert.Null(reader.GetProperty(Terminal, "P1", 12, typeof(int)));
            Assert.Equal("AT-100", reader.GetProperty(Terminal, "P1", aid.ProductCodeForHumanUsers, typeof(string)).GetValue<string>());
        }

        [Fact]
        public void IdsAreListedWithAndWithoutAFilter()
        {
            QbaseController controller = new QbaseController(null, new CQbaseFile());
            foreach (Entry entry in new[] { new Entry(Terminal, "P1"), new Entry(Terminal, "P2"), new Entry(cid.Damper, "D1") })
            {
                // P2 gets 5 and the others 2, for the filters below.
                entry.SetAttribute(aid.SizingMode, (short)(entry.ID == "P2" ? 5 : 2));
                controller.SetEntry(entry);
            }

            // Without a filter, every id maps to the id of its class.
            Assert.Equal(new Dictionary<string, uint> { { "P1", Terminal }, { "P2", Terminal }, { "D1", cid.Damper } }, controller.ReadAllIDs());
            Assert.Equal(new[] { "P1", "P2" }, controller.ReadAllIDs(Terminal).Keys);
            // The generic overload compares an attribute with an operator text and a value: "GT" 3
            // keeps only P2 (5), "EQ" 2 keeps P1 and D1 (2). A null class means all classes are
            // searched.
            Assert.Equal(new[] { "P2" }, controller.ReadAllIDs<short>(null, aid.SizingMode, "GT", 3).Keys);
            Assert.Equal(new[] { "P1", "D1" }, controller.ReadAllIDs<short>(null, aid.SizingMode, "EQ", 2).Keys);

            // An id held in two classes is listed once, with the first class.
            controller.SetEntry(new Entry(cid.QmodelAttachment, "P1"));
            // P1 is now in two classes; the listing keeps the first class, the terminal.
            Assert.Equal(Terminal, controller.ReadAllIDs()["P1"]);
        }

        [Fact]
        public void PropertiesAndIdsChangeInTheFile()
        {
            CQbaseFile file = new CQbaseFile();
            QbaseController controller = new QbaseController(null, file);
            Entry source = new Entry(Terminal, "P1");
            source.SetAttribute(aid.ProductCodeForHumanUsers, "AT-100");
            source.SetAttribute(aid.SizingMode, (short)2);
            controller.SetEntry(source);
            controller.SetEntry(new Entry(Terminal, "P2"));

            // A new attribute made with only an id and no name.
            ProductAttribute length = new ProductAttribute(40, null);
            // A decimal is stored and read back as a decimal.
            length.SetValue(12.5m);
            Assert.True(controller.SetProperty(Terminal, "P1", length));
            Assert.Equal(12.5m, controller.GetProperty(Terminal, "P1", 40, typeof(decimal)).GetValue<decimal>());
            // SizingMode was written as short 2 and is read here as ushort, so GetProperty
            // converts to the type asked for.
            Assert.Equal((ushort)2, controller.GetProperty(Terminal, "P1", aid.SizingMode, typeof(ushort)).GetValue<ushort>());
            ProductAttribute sizes = new ProductAttribute(41, null);
            // 60000 does not fit a short, so this checks that the unsigned array keeps its full
            // range.
            sizes.SetValue(new ushort[] { 1, 60000 });
            Assert.True(controller.SetProperty(Terminal, "P2", sizes));
            Assert.Equal(new ushort[] { 1, 60000 }, controller.GetProperty(Terminal, "P2", 41, typeof(ushort[])).GetValue<ushort[]>());
            // An attribute never set gives null, whatever type is asked for.
            Assert.Null(controller.GetProperty(Terminal, "P2", 42, typeof(long[])));

            // The copy leaves the target active and unsaved; the owner of the file saves it.
            Assert.True(controller.CopyProperty(Terminal, "P1", Terminal, "P2", aid.ProductCodeForHumanUsers, typeof(string)));
            // Saves the active record the copy left unsaved, before the copied value is read back.
            Assert.True(file.saveRec());
            Assert.Equal("AT-100", controller.GetProperty(Terminal, "P2", aid.ProductCodeForHumanUsers, typeof(string)).GetValue<string>());
            // Copying an attribute the source lacks returns false.
            Assert.False(controller.CopyProperty(Terminal, "P1", Terminal, "P2", 99, typeof(string)));

            Assert.True(controller.RemoveProperties(Terminal, "P1", new short[] { 40, aid.SizingMode }));
            // Removing an attribute the entry never had still returns true.
            Assert.True(controller.RemoveProperty(Terminal, "P1", 99));
            // After removing 40 and SizingMode, only the product code is left.
            Assert.Equal(new short[] { aid.ProductCodeForHumanUsers }, controller.GetEntry(Terminal, "P1").GetAttributes().Select(a => a.AttributeID));

            // ChangeId refuses an id already used in the class and leaves P1 as it was.
            Assert.False(controller.ChangeId(Terminal, "P1", "P2"));
            Assert.True(controller.ChangeId(Terminal, "P1", "P3"));
            Assert.False(controller.HasEntry(Terminal, "P1"));
            // The entry is found under its new id, and removing it leaves only P2.
            Assert.True(controller.RemoveEntry(Terminal, "P3"));
            Assert.Equal(new[] { "P2" }, controller.ReadAllIDs().Keys);
        }

        [Fact]
        public void GroupsAreFoundByTheirNumber()
        {
            QbaseController controller = new QbaseController(null, new CQbaseFile());
            // A group is keyed by its class and a number, not a text id.
            Group group = new Group(cid.KitchenHood, 42);
            group.SetAttribute(aid.ProductCodeForHumanUsers, "Hood");
            Assert.True(controller.SetEntry(group));

            Assert.True(controller.HasGroup(cid.KitchenHood, 42));
            // This overload checks by the group's own class and number.
            Assert.True(controller.HasGroup(group));
            Group read = controller.GetGroup(cid.KitchenHood, 42);
            Assert.Equal(42u, read.IDNumber);
            Assert.Equal("Hood", read.GetAttributes().Single().GetValue<string>());
            // No group with that number gives null.
            Assert.Null(controller.GetGroup(cid.KitchenHood, 43));
        }

        [Fact]
        public void AttributeAndClassIdsAreLookedUp()
        {
            Assert.Equal("ParentProductID", eaid.GetMCName(aid.ParentProductID));
            // An id that is not in the table gives null.
            Assert.Null(eaid.GetMCName(1));
            Assert.Equal(aid.QmodelProductID, eaid.GetMCKey("QmodelProductID"));
            Assert.True(eaid.ContainsMCName("Product", partial: true));
            // "Product" is not a whole attribute name but is part of some, so only the partial
            // search finds it.
            Assert.False(eaid.ContainsMCName("Product"));
            Assert.True(eaid.IsComplexType(aid.ConnectionPortSizes));
            Assert.False(eaid.IsComplexType(aid.SizingMode));
            // With true as the second argument, the port size attribute gives the array type.
            Assert.Equal(typeof(CConnectionPortSizes[]), eaid.TryGetComplexTypeForAttribute(aid.ConnectionPortSizes, true));

            Assert.Equal("Damper", ecid.GetClassName(cid.Damper));
            Assert.Null(ecid.GetClassName(1));
            Assert.Equal(cid.KitchenHood, ecid.GetClassID("KitchenHood"));
            Assert.Contains(cid.QmodelAttachment, ecid.GetClassIDs());
            // The two class id systems convert in both directions.
            Assert.Equal(cid.Damper, QbaseController.GetClassID(partClassId.PCId_Damper));
            Assert.Equal(partClassId.PCId_Damper, QbaseController.GetPartClassID(cid.Damper));
        }

        [Fact]
        public void AreEqualComparesByTypeValueAndOrder()
        {
            Assert.True(CompareUtils.AreEqual(null, null));
            Assert.False(CompareUtils.AreEqual(null, 5));
            Assert.True(CompareUtils.AreEqual(5, 5));
            // The same number in two different types is not equal.
            Assert.False(CompareUtils.AreEqual(5, 5L));
            Assert.True(CompareUtils.AreEqual(new[] { 1, 2 }, new[] { 1, 2 }));
            // Arrays are compared item by item, so order matters.
            Assert.False(CompareUtils.AreEqual(new[] { 1, 2 }, new[] { 2, 1 }));
            Assert.True(CompareUtils.AreEqual(new List<string> { "a" }, new List<string> { "a" }));
            Assert.True(CompareUtils.AreEqual(Port(1, 125), Port(1, 125)));
            Assert.False(CompareUtils.AreEqual(Port(1, 125), Port(1, 160)));
            // A null in an array equals a null at the same index, but not a record, as the next
            // line shows.
            Assert.True(CompareUtils.AreEqual(new[] { Port(1, 125), null }, new[] { Port(1, 125), null }));
            Assert.False(CompareUtils.AreEqual(new[] { Port(1, 125) }, new[] { (CConnectionPortSizes)null }));
            // Arrays of different lengths are not equal, even when one starts with the other.
            Assert.False(CompareUtils.AreEqual(new[] { Port(1, 125) }, new[] { Port(1, 125), Port(2, 160) }));
        }

        [Fact]
        public void AreEqualComparesNestedGenericAndLinkedValues()
        {
            // Nested arrays and lists are compared by content, not by reference.
            Assert.False(CompareUtils.AreEqual(new[] { new[] { 1 } }, new[] { new[] { 2 } }));
            Assert.False(CompareUtils.AreEqual(new List<int[]> { new[] { 1 } }, new List<int[]> { new[] { 2 } }));
            // Dictionaries are compared by key and value.
            Assert.True(CompareUtils.AreEqual(new Dictionary<string, int> { { "a", 1 } }, new Dictionary<string, int> { { "a", 1 } }));
            Assert.False(CompareUtils.AreEqual(new Dictionary<string, int> { { "a", 1 } }, new Dictionary<string, int> { { "a", 2 } }));
            // Tuples are compared by their items.
            Assert.True(CompareUtils.AreEqual(Tuple.Create(1), Tuple.Create(1)));
            Assert.False(CompareUtils.AreEqual(Tuple.Create(1), Tuple.Create(2)));
            // The two last items differ only in the private link back to their first one.
            Assert.False(CompareUtils.AreEqual(new Item(1).Append(new Item(3)), new Item(2).Append(new Item(3))));
            Item first = new Item(1), second = new Item(1);
            // Each node now links to itself both ways, so the comparison must stop on a cycle
            // instead of recursing without end.
            first.Append(first);
            second.Append(second);
            Assert.True(CompareUtils.AreEqual(first, second));
            second.Value = 2;
            // With one value changed, the cycle is still handled and the difference is found.
            Assert.False(CompareUtils.AreEqual(first, second));
        }
    }
}
