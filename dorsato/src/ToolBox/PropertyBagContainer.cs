/*
 * Wraps a PropertyBag so it can be serialized to JSON or XML with DataContract serializers, and
 * converted to and from XML documents. ParseXml walks an element tree recursively: each element
 * becomes a container, and its attributes and leaf text become entries. Child results are folded
 * into the parent either as a single lifted entry or as a nested bag. Root attributes are stored
 * under the reserved _docAttributes_ entry, which ToXmlElement reads back to rebuild the root tag
 * before appending the bag's XML text and reparsing it. ParseObject instead stores a whole object
 * as one entry named after its type.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using dorsato.root;

namespace dorsato.ToolBox
{
	[DataContract(Namespace="")]
	public class PropertyBagContainer
	{
		/// <summary>
		/// Name delegates to this bag, so replacing the bag through the PropertyBag property also
		/// replaces the name.
		/// </summary>
		protected PropertyBag _bag = new PropertyBag();
		/// <summary>
		/// Static, so setting IgnoreElementsXmlns on any instance changes parsing for all
		/// containers.
		/// </summary>
		protected static bool _ignorePropertiesXmlns = true;

		public PropertyBagContainer()
		{
		}

		public PropertyBagContainer(string name)
		{
			_bag.Name = name;
		}

		/// <summary>
		/// Replaces the default bag with a new one built from the other bag; a null other keeps an
		/// empty bag.
		/// </summary>
		public PropertyBagContainer(PropertyBagContainer other, bool copyChildren)
		{
			this.CopyOther(other, copyChildren);
		}

		private void CopyOther(PropertyBagContainer other, bool copyChildren)
		{
			if (other == null || other == this)
				return;
			this._bag = new PropertyBag(other._bag, copyChildren);
		}

		/// <summary>
		/// EmitDefaultValue false leaves a null name out of the serialized output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string Name
		{
			get { return _bag == null ? null : _bag.Name; }
			set { if (_bag == null) return; _bag.Name = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public PropertyBag PropertyBag
		{
			get { return _bag; }
			set { _bag = value; }
		}

		/// <summary>
		/// Serializes with this object's runtime type, and the stream's bytes are decoded as UTF-8.
		/// </summary>
		public string GetDataContractJsonString()
		{
			string result;
			DataContractJsonSerializer json = new DataContractJsonSerializer(this.GetType());
			using (MemoryStream ms = new MemoryStream())
			{
				json.WriteObject(ms, this);
				ms.Position = 0;
				result = Encoding.UTF8.GetString(ms.ToArray());
			}

			return result;
		}

		/// <summary>
		/// The XML form of the same data, decoded as UTF-8 like the JSON form.
		/// </summary>
		public string GetDataContractXmlString()
		{
			string result;
			DataContractSerializer xml = new DataContractSerializer(this.GetType());
			using (MemoryStream ms = new MemoryStream())
			{
				xml.WriteObject(ms, this);
				ms.Position = 0;
				result = Encoding.UTF8.GetString(ms.ToArray());
			}
			return result;
		}

		/// <summary>
		/// Round-trips through the string, so the bytes are UTF-8 text without a byte order mark.
		/// </summary>
		public byte[] GetDataContractJsonBytes()
		{
			string str = GetDataContractJsonString();
			byte[] result = Encoding.UTF8.GetBytes(str);
			return result;
		}

		public byte[] GetDataContractXmlBytes()
		{
			string str = GetDataContractXmlString();
			byte[] result = Encoding.UTF8.GetBytes(str);
			return result;
		}

		#region static_utility
		/// <summary>
		/// Lifts a leaf: if the child's bag holds exactly one entry with the child's own name, that
		/// entry is added directly, e.g. &lt;Age&gt;5&lt;/Age&gt; adds Age with "5". Anything else
		/// is added as one entry named elementName whose value is the child's whole bag.
		/// </summary>
		private static void ExtractPropertyValue(PropertyBagContainer parentContainer, PropertyBagContainer childContainer, string elementName, ObjProperty parent)
		{
			if (parentContainer == null || childContainer == null)
				return;
			ObjProperty thisBagValue = childContainer.PropertyBag.Count == 1 ? childContainer.PropertyBag[0] : null;
			if ((thisBagValue != null) && ((thisBagValue.Name == childContainer.Name)))
			{
				parentContainer.PropertyBag.Add(thisBagValue);
			}
			else
			{
				parentContainer.PropertyBag.Add(elementName, childContainer.PropertyBag, false, parent, false);
			}
		}

		/// <summary>
		/// A single entry whose value is neither a bag nor a container becomes the target's Value
		/// (the entry itself, not its value); otherwise the whole bag becomes its Children.
		/// </summary>
		private static void ExtractPropertyValue(ObjProperty targetProperty, PropertyBag bag)
		{
			if (targetProperty == null || bag == null)
				return;

			ObjProperty thisBagValue = bag.Count == 1 ? bag[0] : null;
			if ((thisBagValue != null) && ((thisBagValue.Value is PropertyBag == false) && (thisBagValue.Value is PropertyBagContainer == false)))
			{
				targetProperty.Value = thisBagValue;
			}
			else
			{
				targetProperty.Children = bag;
			}
		}

		public void Clear()
		{
			if (_bag == null)
				return;
			_bag.Clear();
		}

		/// <summary>
		/// A null object yields an empty container rather than null.
		/// </summary>
		public static PropertyBagContainer ParseObject(object obj, ObjProperty parent = null)
		{
			PropertyBagContainer result = new PropertyBagContainer();
			if (obj == null)
				return result;
			ParseObjectProperties(obj, result, parent);
			return result;
		}

		/// <summary>
		/// Adds one entry named after the runtime type, with the object as value and
		/// transformObject set; ParseObject does not look at the returned status.
		/// </summary>
		private static ObjectStatus ParseObjectProperties(object obj, PropertyBagContainer bagObject, ObjProperty parent)
		{
			ObjectStatus result = new ObjectStatus();
			string fName = XObjectInfo.GetPropertyName(() => ParseObjectProperties(null, null, null));
			if (obj == null || bagObject == null)
			{
				result.AddError(fName + ": input Object or target bag is null");
				return result;
			}
			Type t = obj.GetType();
			string typeName = t.Name;
			if (bagObject.PropertyBag == null)
				bagObject.PropertyBag = new PropertyBag(typeName);
			bagObject.PropertyBag.Add(new ObjProperty(typeName, obj, true, parent, false, false));
			result.AddSuccess(fName + ": parsed object of type '" + typeName + "' ok.");
			return result;
		}

		public bool IgnoreElementsXmlns
		{
			get { return _ignorePropertiesXmlns; }
			set { _ignorePropertiesXmlns = value; }
		}

		/// <summary>
		/// Every attribute becomes an entry flagged as an XML attribute and parented to the node's
		/// property; the bag is named after the element.
		/// </summary>
		static PropertyBag ParseXmlNodeAttributes(XElement xnode, ObjProperty parent)
		{
			PropertyBag result = new PropertyBag();
			if (xnode == null)
				return result;
			result.Name = xnode.Name.ToString();

			var attributes = xnode.Attributes();
			foreach (var item in attributes)
			{
				// The name is the attribute's text up to the first '=', trimmed.
				string attrFull = item.ToString();
				string[] attrParts = attrFull.Split('=');
				string attrName = attrParts[0].Trim();

				// do not parse xmlns attributes of less important node in the structures
				if (xnode.Parent != null)
				{
					// xmlns declarations are kept on the root and dropped on nested elements while
					// the static flag is set.
					if (_ignorePropertiesXmlns)
						if (attrName.StartsWith("xmlns")) continue;
				}
				result.Add(attrName, item.Value, false, parent, true);
			}

			return result;
		}

		/// <summary>
		/// Rewinds the stream first, so it must be seekable; DTDs are ignored and no resolver is
		/// used. Any load failure returns an empty container, and the stream is closed in every
		/// case, so callers cannot reuse it.
		/// </summary>
		public static PropertyBagContainer ParseXml(Stream stream, bool parseSiblings, ObjProperty parent)
		{
			PropertyBagContainer result = new PropertyBagContainer();
			if (stream == null)
				return result;
			XDocument xdoc = null;
			try {
				stream.Position = 0;
				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				xmlSettings.DtdProcessing = DtdProcessing.Ignore;
				xmlSettings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(stream, xmlSettings))
					xdoc = XDocument.Load(reader, LoadOptions.None);
			} catch (Exception) { return result; // return an empty bag
			}
			finally { stream.Close(); }

			return ParseXml(xdoc.Root, parseSiblings, parent);
		}

		/// <summary>
		/// Parses a Xml node hierarchy, and builds the corresponding bag organization.
		/// </summary>
		/// <param name="xnode">The node element to be parsed</param>
		/// <param name="parseSiblings">If true, parses also the siblings of the input element. This usually happens when the input node is the root element.
		///                             On siblings parseSibling parameter must be set to false.</param>
		public static PropertyBagContainer ParseXml(XElement xnode, bool parseSiblings, ObjProperty parent = null)
		{
			// A null node returns null, unlike the stream overload, which returns an empty
			// container.
			if (xnode == null)
				return null;

			string ns = xnode.GetPrefixOfNamespace(xnode.Name.Namespace);
			string localName = xnode.Name.LocalName;
			// Keeps a namespace prefix in the name, e.g. <x:Item> becomes "x:Item"; an empty
			// prefix, or "xmlnx", leaves just the local name.
			localName = (!string.IsNullOrEmpty(ns) && ns != "xmlnx") ? ns + ":" + localName : localName; 
			PropertyBagContainer result = new PropertyBagContainer(localName);
			// Parent for all entries made from this element and its children; it is itself added
			// to the bag only for a plain leaf.
			ObjProperty nodeProperty = new ObjProperty(localName, parent, false);

			// add attributes to the result contaier
			PropertyBagContainer attributesContainer = new PropertyBagContainer(PropertyBag._xmlDocAttributes);
			// Collects child results, which are merged into this element's bag after its attribute
			// entries.
			PropertyBagContainer elementsContainer = new PropertyBagContainer("Properties");
			attributesContainer.PropertyBag = ParseXmlNodeAttributes(xnode, nodeProperty);

			if (attributesContainer.PropertyBag.Count > 0)
			{
				// Root attributes go in one nested _docAttributes_ bag so ToXmlElement can put
				// them back on the root tag; other elements get their attributes inline plus a
				// "Value" entry for the text of a leaf (an element with children has its text in them).
				if (xnode.Parent == null)
					result.PropertyBag.Add(PropertyBag._xmlDocAttributes, attributesContainer.PropertyBag, false, nodeProperty, true);
				else
				{
					foreach (ObjProperty item in attributesContainer.PropertyBag)
					{
						result.PropertyBag.Add(item);
					}
					if (!xnode.HasElements && !string.IsNullOrEmpty(xnode.Value))
						result.PropertyBag.Add(new ObjProperty("Value", xnode.Value, false, nodeProperty, false, false));
				}
			}

			// if the node has no child elements just parse the element value
			if (!xnode.HasElements)
			{
				// A leaf with no attributes becomes one entry named after the element holding its
				// text, e.g. <Age>5</Age> gives Age with "5". A leaf with attributes already has
				// them plus a Value entry.
				if( result.PropertyBag.Count<=0 )
				{
					nodeProperty.Value = xnode.Value;
					result.PropertyBag.Add(nodeProperty);
				}
				return result;
			}

			// parse ...child elements
			var elements = xnode.Nodes().Where(item => item.NodeType == XmlNodeType.Element);
			foreach (var element in elements)
			{
				// the class can't parse comments
				string childName = ((XElement)element).Name.LocalName;
				// Children are parsed without siblings, so each is visited once; empty results are
				// dropped.
				var childContainer = ParseXml((XElement)element, false, nodeProperty);
				if ((childContainer == null) || (childContainer.PropertyBag == null) || (childContainer.PropertyBag.Count <= 0))
					continue;

				ExtractPropertyValue(elementsContainer, childContainer, childName, nodeProperty);
			}
			// Child entries follow the attribute entries, in document order.
			result.PropertyBag.AddRange(elementsContainer.PropertyBag);

			// parse ...siblings (recursive)
			if (parseSiblings)
			{
				// only the node with no parent have no parent node, then is the root: parse its siblings
				XNode sibling = xnode.NextNode;
				while (sibling != null)
				{
					XElement newElement = sibling as XElement;
					if (newElement == null)
					{
						sibling = sibling.NextNode;
						continue;
					}
					PropertyBagContainer newContainer = ParseXml(newElement, false, nodeProperty);
					if ((newContainer != null) && (newContainer.PropertyBag != null) && (newContainer.PropertyBag.Count > 0))
					{
						// Siblings are keyed by Name.ToString(), which includes the namespace in
						// braces when there is one, and are added straight to this element's bag.
						ExtractPropertyValue(result, newContainer, newElement.Name.ToString(), nodeProperty);
					}
					sibling = sibling.NextNode;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the text after the first ':', e.g. "x:Item" gives "Item" and "a:b:c" gives "b";
		/// a name without ':' comes back whole.
		/// </summary>
		static string PropertyLocalName(string propertyFullName)
		{
			if (string.IsNullOrEmpty(propertyFullName))
				return "";
			string[] ss = propertyFullName.Split(':');
			if (ss.Length >= 2) return ss[1];
			return ss[0];
		}

		/// <summary>
		/// Rebuilds XML as text, with escaped values and encoded names, and parses it back; any
		/// markup error makes the result null.
		/// </summary>
		public XElement ToXmlElement()
		{
			if (_bag == null)
				return null;

			MemoryStream ms = new MemoryStream();
			StreamWriter writer = new StreamWriter(ms);

			// The lookup ignores case; without this entry the root tag is written without
			// attributes.
			ObjProperty attrs = _bag[PropertyBag._xmlDocAttributes];
			string item, s;

			string name = XmlConvert.EncodeName(this.Name);
			item = "<" + name;
			writer.Write(item);

			if (attrs != null && attrs.Children != null) {
				foreach (var prop in attrs.Children) {
					item = " " + XmlConvert.EncodeName(prop.Name) + "=\"" + System.Security.SecurityElement.Escape(prop.ValueAsString) + "\"";
					writer.Write(item);
				}
			}

			item = ">";
			writer.Write(item);

			s = _bag.ToXmlstring();
			s = s + "</" + name + ">";
			writer.Write(s);
			// Flushing and rewinding are needed before reading, or the reader would see none of
			// the buffered text.
			writer.Flush();
			ms.Flush();
			ms.Position = 0;
			XDocument xdoc = null;
			try {
                System.Xml.XmlReaderSettings xmlSettings = new XmlReaderSettings();
				xmlSettings.IgnoreComments = true;
				xmlSettings.DtdProcessing = DtdProcessing.Ignore;
				xmlSettings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(ms, xmlSettings))
					xdoc = XDocument.Load(reader, LoadOptions.None);

			} catch (Exception) { return null; }
			finally { ms.Close(); }

			// The first element is the rebuilt root.
			return xdoc.Elements().First();
		}

		#endregion
	}
}
