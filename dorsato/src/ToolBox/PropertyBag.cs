/*
 * Keeps an ordered list of named ObjProperty entries, whose values can be other bags. It offers
 * case-insensitive lookup by name, lookup by value, and change notification when entries are added
 * or removed. When UseUniqueNames is set, adding an entry whose name already exists overwrites
 * that entry's value instead of appending. Static helpers flatten nested bags into entry and
 * child-bag pairs, and copy entry values onto a .NET object's writable properties by reflection,
 * matching names or PropertyNamesAttribute aliases. A bag can also be rendered as an XML fragment,
 * recursing into child bags, or as a two-column Name/Value DataTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using dorsato.root;


namespace dorsato.ToolBox
{
	public class PropertyBag : XObjectListNotifier<ObjProperty>
	{
		/// <summary>
		/// Reserved entry name under which ParseXml stores a root element's attributes as a nested
		/// bag.
		/// </summary>
		public const string _xmlDocAttributes = "_docAttributes_";

		/// <summary>
		/// When true, Add with a name already present (compared ignoring case) replaces that
		/// entry's value rather than appending a second entry.
		/// </summary>
		public bool UseUniqueNames
		{
			get { return _uniqueNames; }
			set { _uniqueNames = value; }
		}

		private string _name = "";
		private string _description = "";
		private bool _uniqueNames = false;

		public PropertyBag()
		{
			Init_Instance();
		}

		/// <summary>
		/// The argument goes into Name, not Description.
		/// </summary>
		public PropertyBag(string description)
		{
			Init_Instance();
			_name = description;
		}

		public PropertyBag(PropertyBag other, bool copyChildren)
		{
			Init_Instance();
			this.Copy(other, copyChildren);
		}

		/// <summary>
		/// Copies other's name into Description and adds the same ObjProperty instances, so both
		/// bags share them; with copyChildren set, each item is added once as a deep copy instead.
		/// </summary>
		protected void Copy(PropertyBag other, bool copyChildren = false)
		{
			if (other == null || other == this) return;
			this.Description = other._name;
			if (copyChildren)
				CopyChildren(other);
			else
				AddRange(other);
		}

		private void CopyChildren(PropertyBag other)
		{
			if (other == null || other == this) return;
			foreach (ObjProperty item in other)
			{
				Add(new ObjProperty(item));
			}
		}

		private void Init_Instance()
		{
		}

		public string Description
		{
			get { return this._description; }
			set
			{
				if (value == _description) return;
				_description = value;
				this.NotifyPropertyChanged(() => Description);
			}
		}

		public string Name
		{
			get { return this._name; }
			set
			{
				if (value == _name) return;
				_name = value;
				this.NotifyPropertyChanged(() => Name);
			}
		}

		/// <summary>
		/// Returns the first entry whose name matches, or null for a null or empty name or for no
		/// match; later entries with the same name are never returned.
		/// </summary>
		public ObjProperty this[string propertyName, bool ignoreCase]
		{
			get
			{
				if (string.IsNullOrEmpty(propertyName))
					return null;
				else
				{
					return this.FirstOrDefault((ObjProperty i) => string.Compare(i.Name, propertyName, ignoreCase) == 0);
				}
			}
		}

		/// <summary>
		/// Defaults to a case-insensitive match, so "Age" finds an entry named "age".
		/// </summary>
		public ObjProperty this[string propertyName]
		{
			get { return this[propertyName, true]; }
		}

		/// <summary>
		/// Compares each entry's ValueAsString with the given text; null or empty text returns null
		/// rather than matching an empty value.
		/// </summary>
		public ObjProperty ItemByValue(string str_val, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(str_val))
				return null;
			else
			{
				return this.FirstOrDefault(i => string.Compare(i.ValueAsString, str_val, ignoreCase) == 0);
			}
		}

		/// <summary>
		/// Matches by value equality, so a value type matches an equal value stored separately.
		/// </summary>
		public ObjProperty ItemByValue(object obj_val)
		{
			if (obj_val == null)
				return null;
			else
				return this.FirstOrDefault(i => object.Equals(i.Value, obj_val));
		}

		public void Add(string str_name, object obj_value, bool transformObject, ObjProperty parent, bool isXmlAttribute)
		{
			ObjProperty i = new ObjProperty(str_name, obj_value, transformObject, parent, isXmlAttribute, false);
			Add(i);
		}

		/// <summary>
		/// The existing-name lookup ignores case, so with UseUniqueNames set, adding "AGE" after
		/// "age" updates "age" and keeps its name. The Children change is raised in both branches,
		/// even when only a value was overwritten; a null argument returns without notifying.
		/// </summary>
		public void Add(ObjProperty obj)
		{
			if (obj == null) return;

			ObjProperty item = this[obj.Name];
            if (_uniqueNames && item != null)
			{
				item.Value = obj.Value;
			}
			else
				base.Add(obj);
			this.NotifyPropertyChanged(() => Children);
		}

		/// <summary>
		/// Unlike the default indexer, this lookup is case-sensitive, and only the first entry with
		/// that exact name is removed.
		/// </summary>
		public bool Remove(string propertyName)
		{
			ObjProperty item = this[propertyName, false];
			if (item == null)
				return false;
			else
			{
				bool result = base.Remove(item);
				if (result)
					this.NotifyPropertyChanged(() => Children);
				return result;
			}
		}

		public void SetParent(ObjProperty parent)
		{
			foreach (ObjProperty member in this)
				member.Parent = parent;
		}

		/// <summary>
		/// Ignores case, like the default indexer; a null name matches only entries whose name is
		/// null.
		/// </summary>
		public bool Contains(string propertyName)
		{
			bool caseOption = true;
			return this.Any(i => string.Compare(i.Name, propertyName, caseOption) == 0);
		}

		/// <summary>
		/// The Value of the first entry that holds a PropertyBag, or null when no entry does;
		/// further nested bags are not reachable through this property.
		/// </summary>
		public PropertyBag Children
		{
			get
			{
				return this.Where(item => item.Value != null && item.Value is PropertyBag)
					.Select(item => item.Value).FirstOrDefault() as PropertyBag;
			}
		}

		/// <summary>
		/// Collects the matches from each entry in order; the matching itself happens in
		/// ObjProperty.
		/// </summary>
		public List<PropertyBag> PropertyBagNamedList(string propertyBagName)
		{
			List<PropertyBag> result = new List<PropertyBag>();
			foreach (ObjProperty item in this)
			{
				result.AddRange(item.PropertyBagNamedList(propertyBagName));
			}
			return result;
		}

		#region static_utility
		/// <summary>
		/// Walks depth-first: each entry with Children is recorded as a pair, immediately followed
		/// by the pairs found inside its children. Null or empty input gives null, but a non-empty
		/// bag without nested entries gives an empty list.
		/// </summary>
		public static List<ObjectPropertyInfo> FlatPropertyBag(PropertyBag hierarchialBag)
		{
			List<ObjectPropertyInfo> result = new List<ObjectPropertyInfo>();
			if ((hierarchialBag != null) && (hierarchialBag.Count > 0))
			{
				var hierarchialMembers =
					hierarchialBag.Where(obj => obj.Children != null)
						.Select(obj => new { obj, obj.Children });
				foreach (var item in hierarchialMembers)
				{
					result.Add(new ObjectPropertyInfo(item.obj, item.Children));
					var childObjs = FlatPropertyBag(item.Children);
					if ((childObjs != null) && (childObjs.Count > 0))
						result.AddRange(childObjs);
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// Returns false only for a null target, a null or empty bag, or when reading the target's
		/// properties throws. Otherwise it returns true even if no property was set, because
		/// per-entry conversion failures are swallowed. Entries with Children are skipped, so
		/// nested bags are never assigned.
		/// </summary>
		public static bool AssignObjectProperties(object targetObject, PropertyBag bag)
		{
			if ((targetObject == null) || (bag == null) || (bag.Count <= 0))
				return false;
			IEnumerable<PropertyInfo> properties = null;
			try { properties = targetObject.GetType().GetProperties(); }
			catch (Exception) { return false; } // don't throw any exception

			foreach (ObjProperty member in bag)
			{
				if (member.Children != null)
				{
					continue;
				}
				PropertyInfo pInfo = FindPropertyForName(properties, member.Name);
				if (pInfo == null || !pInfo.CanWrite)
				{
					continue;
				}
				Type pType = pInfo.PropertyType;
				object newVal = null; string valStr = null;
				try
				{
					valStr = member.ValueAsString;
					// Enums are parsed from the entry's text, e.g. "Red" for a property of an enum
					// type with a Red member.
					if (pType.BaseType == typeof(System.Enum))
					{
						newVal = Enum.Parse(pType, valStr);
					}
					else
					{
						bool isNullableEnum = false;
						// Nullable<T> targets take null for empty text, otherwise the text
						// converted to T, e.g. "42" becomes 42 for an int? property.
						if (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(Nullable<>)) isNullableEnum = true;
						if (isNullableEnum)
						{
							if (string.IsNullOrEmpty(valStr)) newVal = null;
							else newVal = Convert.ChangeType(valStr, pType.GetGenericArguments()[0]);
						}
						else
						{
							// Other targets convert the raw Value, not its text.
							newVal = Convert.ChangeType(member.Value, pType);
						}
					}
					pInfo.SetValue(targetObject, newVal);
				}
				catch (Exception) { } // just ignore different types between the two objects
			}
			return true;
		}

		/// <summary>
		/// The first pass matches property names ignoring case over all properties. The second pass
		/// returns the first property carrying a PropertyNamesAttribute alias that matches ignoring
		/// case, so an alias is used only when no property name matches.
		/// </summary>
		public static PropertyInfo FindPropertyForName(IEnumerable<PropertyInfo> properties, string name)
		{
			if (properties == null || string.IsNullOrEmpty(name)) return null;
			bool ignoreCase = true;
			bool cs = false; // case sensitive
			var memberInfo = properties.Where((p) => (0 == string.Compare(p.Name, name, ignoreCase))).FirstOrDefault();
			if (memberInfo != null) return memberInfo;
			foreach (PropertyInfo pInfo in properties)
			{
				if (0 == string.Compare(pInfo.Name, name, cs))
				{ return pInfo; }
				IEnumerable<PropertyNamesAttribute> attributes = pInfo.GetCustomAttributes<PropertyNamesAttribute>();
				foreach (PropertyNamesAttribute attribute in attributes)
				{
					if (0 == string.Compare(attribute.Name, name, ignoreCase))
						return pInfo;
				}
			}
			return null;
		}
		#endregion

		#region xml
		/// <summary>
		/// Builds XML text by string concatenation; values are escaped, names that are not XML names
		/// are encoded, and the _docAttributes_ entry is skipped because the container writes it on
		/// the root tag.
		/// </summary>
		public string ToXmlstring()
		{
			// Entries flagged as XML attributes are not written as elements here; they appear only
			// through an element's XmlAttributes.
			var elements = this.Where(i => i.IsXmlAttribute == false).ToList();
			string s = "";
			foreach (ObjProperty item in elements)
			{
				if (item.Name == _xmlDocAttributes)
					continue;
				List<ObjProperty> xmlAttributes = item.XmlAttributes;
				string name = XmlConvert.EncodeName(item.Name);
				s += "<" + name;
				if (xmlAttributes != null)
				{
					foreach (ObjProperty attr in xmlAttributes)
					{
						s += " " + XmlConvert.EncodeName(attr.Name) + "=\"" + SecurityElement.Escape(attr.ValueAsString) + "\"";
					}
					// An element whose attributes number at least as many as its children is
					// closed as empty, so its content is written only through those attributes.
					if (xmlAttributes.Count >= item.Children.Count)
					{
						s += "/>"; continue;
					}
				}
			
				// A leaf with empty text becomes <name/>; otherwise its escaped text is wrapped,
				// e.g. an entry Age with text "5" gives <Age>5</Age>.
				if (item.Children == null)
				{
					var valStr = item.ValueAsString;
					if (string.IsNullOrEmpty(valStr))
						s += "/>";
					else
						s += ">" + SecurityElement.Escape(valStr) + "</" + name + ">";
				}
				else
				{
					s += ">" + item.Children.ToXmlstring();
					s += "</" + name + ">";
				}
			}
			return s;
		}
		#endregion
		/// <summary>
		/// The Value column takes the ValueType of the first entry (string if null). A later entry
		/// whose value that column rejects, such as "abc" under an int column, drops its row rather
		/// than failing the table. An empty bag returns a table without columns.
		/// </summary>
		public DataTable DataTable
		{
			get
			{
				var dataTable = new System.Data.DataTable();
				if (this.Count <= 0)
					return dataTable;

				Type tableColumnType = this[0].ValueType;
				if (tableColumnType == null) tableColumnType = typeof(string);
				DataColumn dataColumn = new DataColumn("Name", typeof(string));
				dataTable.Columns.Add(dataColumn);
				dataColumn = new DataColumn("Value", tableColumnType);
				dataTable.Columns.Add(dataColumn);

				foreach (ObjProperty member in this)
				{
					DataRow row = dataTable.NewRow();
					bool rowOk = true;
					for (int c = 0; c <= 1; c++)
					{
						try
						{
							row[c] = (c == 0) ? member.Name : member.Value;
						}
						catch (Exception)
						{
							rowOk = false;
							break;
						}
					}
					if (rowOk)
						dataTable.Rows.Add(row);
				}
				return dataTable;
			}
		}

	}

	/// <summary>
	/// Pairs an entry with the child bag it holds, as produced by FlatPropertyBag.
	/// </summary>
	public class ObjectPropertyInfo
	{
		public ObjProperty Obj { get; set; }
		public PropertyBag BagObj { get; set; }

		public ObjectPropertyInfo(ObjProperty obj, PropertyBag bag)
		{
			this.Obj = obj;
			this.BagObj = bag;
		}
	}
}
