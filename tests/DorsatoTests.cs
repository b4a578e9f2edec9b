/*
 * Exercises the dorsato toolbox: ObjectStatus message collection, PropertyBagContainer parsing of
 * XML, objects and data records into ObjProperty trees, search and lookup in those trees, copying
 * bag values back onto objects, JSON and XML serialization, and shallow versus deep copies. The
 * small classes below give the parser a nested, aliased, nullable, list-holding and
 * self-referencing shape. ObjProperty's type rules are static members, so a setting made in one
 * test, such as the forced Uri expansion, stays in effect for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator.Tests
{
    /// <summary>
    /// The bag sets this enum from the text Green.
    /// </summary>
    public enum Color { Red, Green }

    public class Order
    {
        public string Id { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// The alias lets a bag item named Colour assign this property.
        /// </summary>
        [PropertyNames("Colour")]
        public Color Color { get; set; }
        /// <summary>
        /// An empty string in the bag sets this nullable back to null.
        /// </summary>
        public int? Discount { get; set; }
        /// <summary>
        /// A framework type, so it is kept as a value and not expanded unless forced.
        /// </summary>
        public Uri Link { get; set; }
        public Customer Customer { get; set; }
        /// <summary>
        /// A List subclass: its elements are expanded as children, while a plain List&lt;Line&gt;
        /// stays a single value.
        /// </summary>
        public LineList Lines { get; set; }
    }
    public class Customer { public string Name { get; set; } }
    public class Line { public string Product { get; set; } }
    public class LineList : List<Line> { }
    /// <summary>
    /// Its full name is excluded from expansion in the object test.
    /// </summary>
    public class Hidden { public string Secret { get; set; } }
    /// <summary>
    /// Refers to its own type, for the nesting-depth and loop checks.
    /// </summary>
    public class Chain { public Chain Next { get; set; } public Hidden Hidden { get; set; } }

    public class DorsatoTests
    {
        /// <summary>
        /// Adds the given items to a new bag in order, without copying them.
        /// </summary>
        static PropertyBag Bag(params ObjProperty[] items)
        {
            var bag = new PropertyBag();
            foreach (var item in items) bag.Add(item);
            return bag;
        }

        [Fact]
        public void StatusCollectsMessagesByKindAndResets()
        {
            var status = new ObjectStatus(ObjectTaskStatus.running);
            Assert.True(status.IsRunning);
            Assert.False(status.HasErrors);

            status.AddError("bad");
            status.AddWarning("careful");
            status.AddSuccess("done");
            Assert.Equal("bad", status.ErrorMessages.Single().Message);
            Assert.Equal("careful", status.WarningMessages.Single().Message);
            Assert.Equal("done", status.OkMessages.Single().Message);
            Assert.Empty(status.UnknownMessages);
            Assert.True(status.HasErrors && status.HasWarnings && status.HasSuccess && !status.HasUnknown);

            // Each task status maps to a final status: partialError to warning, inError to
            // inError, success to ok.
            status.Status = ObjectTaskStatus.partialError;
            Assert.Equal(StatusFinal.warning, status.FinalStatus);
            status.Status = ObjectTaskStatus.inError;
            Assert.Equal(StatusFinal.inError, status.FinalStatus);
            status.Status = ObjectTaskStatus.success;
            Assert.Equal(StatusFinal.ok, status.FinalStatus);

            // Reset empties the message list and returns the final status to unknown.
            status.Reset();
            Assert.Equal(StatusFinal.unknown, status.FinalStatus);
            Assert.Empty(status.MessageList);
        }

        [Fact]
        public void XmlBecomesABagAndGoesBackToXml()
        {
            // Covers a namespace prefix, an attribute on the root, an element with both an
            // attribute and escaped text, and a nested group.
            string xml = "<list xmlns:x=\"urn:x\" kind=\"a\"><x:item>1</x:item><entry key=\"k\">v &amp; w</entry><group><sub>2</sub></group></list>";
            var container = PropertyBagContainer.ParseXml(new MemoryStream(Encoding.UTF8.GetBytes(xml)), true, null);

            Assert.Equal("list", container.Name);
            var bag = container.PropertyBag;
            // Attributes of the root element go into a separate item under the _xmlDocAttributes
            // key.
            Assert.Equal("a", bag[PropertyBag._xmlDocAttributes].Children["kind"].ValueAsString);
            // A prefixed element keeps its prefix in the item name.
            Assert.Equal("1", bag["x:item"].ValueAsString);
            Assert.Equal("k", bag["entry"].Children["key"].ValueAsString);
            Assert.True(bag["entry"].Children["key"].IsXmlAttribute);
            // When an element has attributes, its text becomes a child named Value next to the
            // attribute items, and the entity comes back decoded.
            Assert.Equal("v & w", bag["entry"].Children["Value"].ValueAsString);
            Assert.Equal(new[] { "sub" }, bag["group"].Children.Select(p => p.Name));

            // Writing back puts the text into a Value element, re-escapes the ampersand and keeps
            // the attribute as an attribute.
            Assert.Equal("<entry key=\"k\"><Value>v &amp; w</Value></entry><group><sub>2</sub></group>",
                Bag(bag["entry"], bag["group"]).ToXmlstring());
            // Converting back restores the root attribute and resolves the x prefix to its urn:x
            // namespace.
            XElement element = container.ToXmlElement();
            Assert.Equal("a", element.Attribute("kind").Value);
            Assert.Equal("1", element.Element(XName.Get("item", "urn:x")).Value);

            // The unclosed root does not throw; it gives a container with an empty bag.
            Assert.Empty(PropertyBagContainer.ParseXml(new MemoryStream(Encoding.UTF8.GetBytes("<list>")), true, null).PropertyBag);

            // An element outside any document is the root of its own tree.
            var standalone = PropertyBagContainer.ParseXml(XElement.Parse("<a k=\"1\"><b c=\"2\">t</b></a>"), true);
            Assert.Equal("1", standalone.PropertyBag[PropertyBag._xmlDocAttributes].Children["k"].ValueAsString);
            Assert.Equal("2", standalone.PropertyBag["b"].Children["c"].ValueAsString);
        }

        [Fact]
        public void ObjectBecomesABagWithinTheTypeRules()
        {
            // Six levels below the top are expanded. The assertion on expanded levels below
            // depends on this value.
            ObjProperty.MaxNestLevel = 6; // as iProject sets it
            ObjProperty.ExcludeSystemType(typeof(Hidden).FullName);
            var order = new Order
            {
                Id = "o1", Quantity = 3, Link = new Uri("http://localhost/o1"),
                Customer = new Customer { Name = "Ann" },
                Lines = new LineList { new Line { Product = "p1" }, null, new Line { Product = "p2" } },
            };

            // ParseObject wraps the object in an item named after its type, so the members sit one
            // level down.
            var bag = PropertyBagContainer.ParseObject(order).PropertyBag["Order"].Children;

            Assert.Equal("3", bag["Quantity"].ValueAsString);
            Assert.Equal("Ann", bag["Customer"].Children["Name"].ValueAsString);
            // The null element of the three is skipped, so two Line children remain.
            Assert.Equal(new[] { "Line", "Line" }, bag["Lines"].Children.Select(p => p.Name));
            Assert.Equal("p2", bag["Lines"].Children[1].Children["Product"].ValueAsString);
            // Framework types are kept as they are.
            Assert.Same(order.Link, bag["Link"].Value);
            Assert.IsType<List<Line>>(ObjProperty.Object2PropertyBag(new { L = new List<Line>() }, "x", null)["L"].Value);

            // Excluded types, and values nested deeper than MaxNestLevel, are not expanded.
            var chain = new Chain();
            // Builds eleven Chain objects, so the chain runs past the nesting limit.
            for (int i = 0; i < 10; i++) chain = new Chain { Next = chain };
            chain.Hidden = new Hidden();
            var top = ObjProperty.Object2PropertyBag(chain, "chain", null);
            // The excluded type is kept as its object instead of being expanded.
            Assert.IsType<Hidden>(top["Hidden"].Value);
            int expandedLevels = 0;
            var node = top["Next"];
            // Counts the Next nodes that have children, walking down until the first node left
            // unexpanded.
            for (; node.Children != null; node = node.Children["Next"]) expandedLevels++;
            Assert.Equal(7, expandedLevels); // 0 to 6 parents
            Assert.IsType<Chain>(node.Value);

            // A member pointing back to an object that is being expanded is kept as it is.
            var looped = new Chain();
            // looped.Next.Next is looped itself.
            looped.Next = new Chain { Next = looped };
            // Object2PropertyBag returns the bag without a wrapper, whereas ParseObject adds the
            // type-named item first.
            var back = PropertyBagContainer.ParseObject(looped).PropertyBag["Chain"].Children["Next"].Children["Next"];
            // The node where the loop closes holds the original object instead of expanding it
            // again.
            Assert.Same(looped, back.Value);

            // The first call registers Uri and returns true; the repeat returns false because Uri
            // is already registered.
            Assert.True(ObjProperty.ForceIncludeSystemType(typeof(Uri)));
            Assert.False(ObjProperty.ForceIncludeSystemType(typeof(Uri)));
            var forced = ObjProperty.Object2PropertyBag(new Order { Link = new Uri("http://localhost/o2") }, "o", null);
            // Once forced, a Uri is expanded into its members, such as Host.
            Assert.Equal("localhost", forced["Link"].Children["Host"].ValueAsString);
        }

        [Fact]
        public void SearchAndFindReachEveryLevelOfATree()
        {
            var bag = ObjProperty.Object2PropertyBag(new Order
            {
                Id = "o1", Customer = new Customer { Name = "Ann" },
                Lines = new LineList { new Line { Product = "annex" } },
            }, "order", null);
            // Wrapping the bag as a node's value gives a root node that SearchList and FindItem
            // can walk.
            var root = new ObjProperty("order") { Value = bag };

            // Both filters match a case-insensitive substring. Here the name filter rules out
            // Product, although annex contains ann.
            Assert.Equal(new[] { "Name" }, root.SearchList("NAME", "ann").Select(p => p.Name));
            Assert.Equal(new[] { "Name", "Product" }, root.SearchList(null, "ANN").Select(p => p.Name));
            Assert.Equal(new[] { "Customer" }, root.SearchList("cust", null).Select(p => p.Name));
            // With neither filter set, nothing is returned.
            Assert.Empty(root.SearchList(null, null));

            var product = bag["Lines"].Children[0].Children["product"];
            // FindItem matches by instance: a new node with the same name is not found.
            Assert.Same(product, root.FindItem(product));
            Assert.Null(root.FindItem(new ObjProperty("Product")));
            Assert.Equal("\\Lines\\Product", product.Path);

            Assert.Single(bag.PropertyBagNamedList("Customer"));
            // With false, the lowercase id does not find the item named Id, while the plain
            // indexer found Product from product above.
            Assert.Null(bag["id", false]);
            // With true, O1 matches the value o1.
            Assert.Same(bag["Id"], bag.ItemByValue("O1", true));
            // Only the nested nodes appear, in depth order; leaf values such as Id are left out.
            Assert.Equal(new[] { "Customer", "Lines", "Line" }, PropertyBag.FlatPropertyBag(bag).Select(i => i.Obj.Name));
        }

        [Fact]
        public void ValuesAreFoundByEqualValueNotBySameBox()
        {
            // Each argument is a separate box, so finding 7 shows ItemByValue compares values and
            // not references.
            var bag = Bag(new ObjProperty("a", 5, false, null), new ObjProperty("b", 7, false, null));
            Assert.Equal("b", bag.ItemByValue(7).Name);
            Assert.Null(bag.ItemByValue(8));
        }

        [Fact]
        public void BagValuesAreCopiedOntoAnObjectByNameOrAlias()
        {
            // The lowercase id still sets Id, the text 4 is converted to an int, the alias sets
            // the enum, and the empty string clears the nullable Discount.
            var bag = Bag(new ObjProperty("id", "o9", false, null), new ObjProperty("Quantity", "4", false, null),
                new ObjProperty("Colour", "Green", false, null), new ObjProperty("Discount", "", false, null),
                new ObjProperty("Customer", Bag(new ObjProperty("Name", "x", false, null)), false, null));
            var order = new Order { Discount = 1 };

            Assert.True(PropertyBag.AssignObjectProperties(order, bag));

            Assert.Equal("o9", order.Id);
            Assert.Equal(4, order.Quantity);
            Assert.Equal(Color.Green, order.Color);
            Assert.Null(order.Discount);
            // The nested Customer bag is not turned into a Customer object.
            Assert.Null(order.Customer);
            // An empty bag assigns nothing, and the method returns false.
            Assert.False(PropertyBag.AssignObjectProperties(order, new PropertyBag()));
        }

        [Fact]
        public void ContainerSerializesToJsonAndXml()
        {
            var container = new PropertyBagContainer("box");
            container.PropertyBag.Add(new ObjProperty("size", 3, false, null));

            string json = container.GetDataContractJsonString();
            Assert.Contains("\"Name\":\"box\"", json);
            Assert.Contains("\"ValueAsString\":\"3\"", json);
            // The byte form is the UTF-8 encoding of the same JSON text.
            Assert.Equal(json, Encoding.UTF8.GetString(container.GetDataContractJsonBytes()));

            var xml = XElement.Parse(container.GetDataContractXmlString());
            Assert.Equal("3", xml.Descendants("ValueAsString").Single().Value);
            // Besides its text, each value records its type name.
            Assert.Equal("Int32", xml.Descendants("ValueTypeName").Single().Value);
            Assert.Equal(container.GetDataContractXmlString(), Encoding.UTF8.GetString(container.GetDataContractXmlBytes()));
        }

        [Fact]
        public void BagsBecomeTablesAndRecordsBecomeBags()
        {
            // The Value column takes int from the items; the string item b gets no row.
            var table = Bag(new ObjProperty("a", 1, false, null), new ObjProperty("b", "x", false, null), new ObjProperty("c", 3, false, null)).DataTable;
            Assert.Equal(typeof(int), table.Columns["Value"].DataType);
            Assert.Equal(new object[] { "a", "c" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));

            var source = new DataTable();
            source.Columns.Add("Id", typeof(int));
            source.Columns.Add("Note", typeof(string));
            source.Rows.Add(12, DBNull.Value);
            using (var reader = source.CreateDataReader())
            {
                reader.Read();
                var record = ObjProperty.DataReaderCurrentRecord2PropertyBag(reader, "row", null);
                Assert.Equal("12", record["Id"].ValueAsString);
                Assert.Equal("Int32", record["Id"].ValueTypeName);
                // DBNull becomes a null Value, while the type name still comes from the column.
                Assert.Null(record["Note"].Value);
                Assert.Equal("String", record["Note"].ValueTypeName);
            }
        }

        [Fact]
        public void CopiesHoldEachItemOnceDeepWhenChildrenAreCopied()
        {
            var child = new ObjProperty("leaf", "v", false, null);
            var original = Bag(new ObjProperty("a", 1, false, null), new ObjProperty("node", Bag(child), false, null));

            // false gives a new bag that holds the same item instances.
            var shallow = new PropertyBag(original, false);
            Assert.Equal(2, shallow.Count);
            Assert.Same(original[0], shallow[0]);

            // true copies every item and nested item, keeping the order and the values.
            var deep = new PropertyBag(original, true);
            Assert.Equal(new[] { "a", "node" }, deep.Select(p => p.Name));
            Assert.NotSame(original["node"], deep["node"]);
            Assert.NotSame(child, deep["node"].Children[0]);
            Assert.Equal("v", deep["node"].Children["leaf"].ValueAsString);

            // The copying constructor with true also copies the container's items deeply.
            var container = new PropertyBagContainer(new PropertyBagContainer { PropertyBag = original }, true);
            Assert.Equal(2, container.PropertyBag.Count);
            Assert.NotSame(original[0], container.PropertyBag[0]);

            // The copy takes the name and value; changing the copy's value leaves the original
            // unchanged.
            var copy = new ObjProperty(child) { Value = "changed" };
            Assert.Equal("leaf", copy.Name);
            Assert.Equal("v", child.ValueAsString);
        }

        [Fact]
        public void ValuesReadAsTypesAndAsText()
        {
            var parent = new ObjProperty("root");
            var number = new ObjProperty("n", "42", false, parent);
            // The text 42 is read as an int and as a double, but not as a boolean.
            Assert.Equal(42, number.ValueAsInt);
            Assert.Equal(42d, number.ValueAsDouble);
            Assert.Null(number.ValueAsBoolean);
            Assert.True(number.IsNumber());
            // ToString joins name and value with =, and Path starts with the parent's name.
            Assert.Equal("n=42", number.ToString());
            Assert.Equal("\\root\\n", number.Path);

            // TRUE in capitals still reads as true.
            var flag = new ObjProperty("f", "TRUE", false, null);
            Assert.True(flag.ValueAsBoolean);
            Assert.Null(flag.ValueAsInt);
            Assert.False(flag.IsNumber());
            // A leading minus sign makes IsNumber false.
            Assert.False(new ObjProperty("m", "-3", false, null).IsNumber());
            Assert.Equal("e=", new ObjProperty("e").ToString());
        }
    }
}
