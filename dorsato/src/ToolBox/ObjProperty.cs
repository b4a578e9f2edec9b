using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using dorsato.root;

namespace dorsato.ToolBox
{
    /// <summary>
    /// One named node of the tree. Value holds either a simple value or a PropertyBag of child
    /// nodes; Parent links upward and builds Path.
    /// </summary>
    [DataContractAttribute(Namespace = "")]
    public class ObjProperty : XObjectNotifier
    {
        /// <summary>
        /// Shared by every instance. Entries are compared by exact, case-sensitive full name and
        /// take precedence over the system-type rules.
        /// </summary>
        static List<string> _forceIncludeSystemTypes = new List<string>();
        static List<string> _forceIncludeSystemAssemblies = new List<string>();
        /// <summary>
        /// Types on this list are never expanded, whatever the other lists say.
        /// </summary>
        static List<string> _excludeSystemTypes = new List<string>();
        /// <summary>
        /// A value nested deeper than this below its root (depth = number of parents) is kept as
        /// it is, not expanded.
        /// </summary>
        static int _maxNestLevel = int.MaxValue;
        /// <summary>
        /// Matched with Contains on the type's full name, so the two namespace prefixes cover every
        /// type in those namespaces.
        /// </summary>
        static string[] _knownTypes = new string[]{
            typeof(char).FullName,
            typeof(string).FullName,
            typeof(Int16).FullName,
            typeof(Int32).FullName,
            typeof(Int64).FullName,
            typeof(IntPtr).FullName,
            typeof(bool).FullName,
            typeof(byte).FullName,
            typeof(DateTime).FullName,
            typeof(DateTimeOffset).FullName,
            typeof(decimal).FullName,
            typeof(double).FullName,
            typeof(Enum).FullName,
            typeof(Guid).FullName,
            typeof(RuntimeFieldHandle).FullName,
            typeof(RuntimeMethodHandle).FullName,
            typeof(RuntimeTypeHandle).FullName,
            typeof(sbyte).FullName,
            typeof(Single).FullName,
            typeof(TimeSpan).FullName,
            typeof(UInt16).FullName,
            typeof(UInt32).FullName,
            typeof(UInt64).FullName,
            typeof(UIntPtr).FullName,
            typeof(ValueType).FullName,
            typeof(DBNull).FullName,
            typeof(ModuleHandle).FullName,
            typeof(PlatformID).FullName,
            typeof(RuntimeArgumentHandle).FullName,
            "System.Globalization.",
            "System.Reflection."
        };
        /// <summary>
        /// ToString always uses this operator, whatever AssignOperator holds.
        /// </summary>
        private const string const_default_assign_string = "=";


        /// <summary>
        /// add an explicit system assembly that must be transformed to a composite object -so all types that belongs to it  will be transformed to composite object
        /// </summary>
        public static bool ForceIncludeSystemAssembly(string assemblyFullName)
        {
            // Returns false for a blank or already registered name, and true only when the name is
            // added.
            if (string.IsNullOrWhiteSpace(assemblyFullName))
                return false;
            if (_forceIncludeSystemAssemblies.Find(i => i == assemblyFullName) != null)
                return false;
            _forceIncludeSystemAssemblies.Add(assemblyFullName);
            return true;
        }
        /// <summary>
        /// add an explicit system assembly that must be transformed to a composite object -so all types that belongs to it  will be transformed to composite object
        /// </summary>
        public static bool ForceIncludeSystemAssembly(Type type)
        {
            if (type==null)
                return false;
            // Registers the type's whole assembly, so every type it defines is expanded.
            return ForceIncludeSystemAssembly(type.Assembly.FullName);
        }

        /// <summary>
        /// add an explicit system type that must be transformed to a composite object
        /// </summary>
        public static bool ForceIncludeSystemType(string typeFullName)
        {
            if (string.IsNullOrWhiteSpace(typeFullName))
                return false;
            if (_forceIncludeSystemTypes.Find(i => i == typeFullName) != null)
                return false;
            _forceIncludeSystemTypes.Add(typeFullName);
            return true;
        }
        /// <summary>
        /// add an explicit system type that must be transformed to a composite object
        /// </summary>
        public static bool ForceIncludeSystemType(Type type)
        {
            if (type == null)
                return false;
            return ForceIncludeSystemType(type.FullName);
        }
        /// <summary>
        /// add an explicit type that must never be transformed to a composite object
        /// </summary>
        public static bool ExcludeSystemType(string typeFullName)
        {
            if (string.IsNullOrWhiteSpace(typeFullName))
                return false;
            if (_excludeSystemTypes.Find(i => i == typeFullName) != null)
                return false;
            _excludeSystemTypes.Add(typeFullName);
            return true;
        }
        public static int MaxNestLevel
        {
            get { return _maxNestLevel; }
            set { _maxNestLevel = value; }
        }
        /// <summary>
        /// .NET has no global assembly cache: an assembly not loaded from the program's own folder
        /// (the shared framework, an MSBuild found elsewhere) counts as the cache did.
        /// </summary>
        private static bool IsGlobalAssembly(Assembly assembly)
        {
            if (assembly.GlobalAssemblyCache)
                return true;
            string location = assembly.IsDynamic ? "" : assembly.Location;
            return !location.StartsWith(AppContext.BaseDirectory, StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsForcedType(Type t)
        {
            // A forced type also covers the types derived from it.
            for (; t != null; t = t.BaseType)
            {
                string name = t.FullName;
                if (_forceIncludeSystemTypes.Find(i => i == name) != null)
                    return true;
            }
            return false;
        }
        private int Depth
        {
            get
            {
                int depth = 0;
                for (ObjProperty p = _parent; p != null; p = p._parent)
                    depth++;
                return depth;
            }
        }
        /// <summary>
        /// True when an ancestor is still expanding this same object, as when a child's property
        /// points back to its parent.
        /// </summary>
        private bool IsExpandedAbove(object value)
        {
            if (value == null)
                return false;
            for (ObjProperty p = _parent; p != null; p = p._parent)
                if (p._value == value)
                    return true;
            return false;
        }
        /// <summary>
        /// check if it is known system types or assemblies
        /// </summary>
        private bool IsSystemType(object value)
        {
            // The excluded list comes first, then the forced lists, so they override the
            // value-type and global assembly cache rules below. A null value counts as a system
            // type, so it is never expanded.
            Type t = value == null ? null :  value.GetType();
            if (t != null && _excludeSystemTypes.Find(i => i == t.FullName) != null)
                return true;
            if (IsForcedType(t))
                return false;
            if (t != null && _forceIncludeSystemAssemblies.Find(i => i == t.Assembly.FullName) != null)
                return false;
            //any value type or any type from a global assembly cache assembly will be considered as a system type
            if (value == null || t == null || t.IsValueType || IsGlobalAssembly(t.Assembly))
                return true;
            //for others use the full name
            foreach (string item in _knownTypes)
            {
                if (t.FullName.Contains(item))
                    return true;
            }
            return false;
        }
        

        public ObjProperty()
        {
            InitInstance();
        }
        public ObjProperty(string name, ObjProperty parent = null, bool isXmlAttribute = false)
        {
            InitInstance();
            _name = name;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
        }
        private void InitInstance()
        {
        }
        ///<summary>
        ///if isTransformableToCompositeObject==false and the extracted value is not a system object then it will be converted to String
        ///otehrwise if it is a system composite object it will be transformed as a list of properties
        ///if isTransformableToCompositeObject==true and value is Array then it will be transformed to a PropertyBag of properties for each item of the array
        ///if value itself is a IEnumerable then it will be transformed to a PropertyBag of properties for each item
        ///</summary>
        public ObjProperty(string str_name, object value, bool transformObject, ObjProperty parent, bool isXmlAttribute = false, bool isReadonly = false)
        {
            InitInstance();
            _name = str_name;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
            _isReadOnly = isReadonly;
            // A value is expanded only when transformObject is true, it is not a system type, it is
            // not nested deeper than MaxNestLevel and no ancestor is expanding it; otherwise it is
            // stored unchanged.
            bool buildAsComposite = transformObject && Depth <= _maxNestLevel && !IsExpandedAbove(value) ? !IsSystemType(value) : false;
            ExtractObjectValue(value, buildAsComposite);
        }
        private void ExtractObjectValue(object value, bool buildCompositeObject)
        {
            if (value == null || !buildCompositeObject)
            {
                _value = value;
                return;
            }
            // The object is held while its members are expanded, so IsExpandedAbove finds it.
            _value = value;
            //lets check list of objects
            IEnumerable enu_list = value as IEnumerable;
            if (enu_list == null)
                enu_list = value as IEnumerable<object>;
            // Any enumerable becomes a PropertyBag named after this property, holding one child
            // per item that is not null.
            if (enu_list != null)
            {
                PropertyBag pb_list = new PropertyBag(_name);
                List<PropertyBag> list = new List<PropertyBag>();
                foreach (object item in enu_list)
                {
                    if (item == null)
                        continue;
                    // Each item's bag is named after its runtime type, so items of one type share
                    // a name. Three items of type Order give three children, all named Order.
                    PropertyBag view = Object2PropertyBag(item, item.GetType().Name, this);
                    if (view != null)
                        list.Add(view);
                }
                foreach (PropertyBag pb_new_child in list)
                    pb_list.Add(new ObjProperty(pb_new_child.Name, pb_new_child, false, this, false));
                _value = pb_list;
                return;
            }
            //it is composite object not list
            _value = Object2PropertyBag(value, _name, this);

        }
        public ObjProperty(string name, object value, string assignOperator, ObjProperty parent, bool isXmlAttribute = false, bool isReadOnly = false)
        {
            InitInstance();
            _name = name;
            _value = value;
            _assignOperator = assignOperator;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
            _isReadOnly = isReadOnly;
        }
        
        public ObjProperty(ObjProperty other)
        {
            InitInstance();
            CopyOther(other);
        }
        /// <summary>
        /// A PropertyBag value goes through new PropertyBag(pb, true); any other value is assigned
        /// as is. Parent is not copied, so the copy starts without one.
        /// </summary>
        public void CopyOther(ObjProperty other)
        {
            if (other == null || other == this)
                return;
            _name = other._name;
            _assignOperator = other._assignOperator;
            _description = other._description;
            _choice_list = other._choice_list;
            _isXmlAttribute = other._isXmlAttribute;
            _isReadOnly = other._isReadOnly;
            _valueTypeName = other._valueTypeName;
            PropertyBag pb = other._value as PropertyBag;
            if (pb != null)
            {
                _value = new PropertyBag(pb, true);
            }
            else
            {
                _value = other._value;
            }
        }
        //----------
        protected string _name = "";
        protected object _value = null;
        protected string _assignOperator = ObjProperty.const_default_assign_string;
        protected string _description = "";
        protected PropertyBag _choice_list = null;
        protected ObjProperty _parent = null;
        protected bool _isXmlAttribute = false;
        protected bool _isReadOnly = false;
        protected string _valueTypeName = null;


        public string AssignOperator
        {
            get { return _assignOperator; }
            set
            {
                // Null is ignored here; only the constructor taking an operator can store null.
                if (value == null)
                    return;
                if (value == _assignOperator)
                    return;
                _assignOperator = value;
                NotifyPropertyChanged(() => AssignOperator);
            }
        }
        public PropertyBag ChoiceList
        {
            get { return _choice_list; }
            set
            {
                if (value == _choice_list)
                    return;
                _choice_list = value;
                NotifyPropertyChanged(() => ChoiceList);
            }
        }
        [DataMemberAttribute(EmitDefaultValue = false)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description)
                    return;
                _description = value;
                NotifyPropertyChanged(() => Description);
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name)
                    return;
                // A null name is stored as an empty string.
                _name = value == null ? "" : value;
                NotifyPropertyChanged(() => Name);
            }
        }

        public virtual object Value
        {
            get { return _value; }
            set
            {
                // Comparison is by reference. Assigning a new box of the same number, such as 5
                // again, counts as a change and raises every event below.
                if (value == _value)
                    return;
                _value = value;
                NotifyPropertyChanged(() => Value);
                NotifyPropertyChanged(() => ValueType);
                NotifyPropertyChanged(() => ValueTypeName);
                NotifyPropertyChanged(() => ValueAsArray);
                NotifyPropertyChanged(() => ValueAsString);
                NotifyPropertyChanged(() => ValueAsPropertyBag);
                NotifyPropertyChanged(() => IsArray);
                NotifyPropertyChanged(() => IsBoolean);
            }
        }
        public Array ValueAsArray
        {
            get { return _value as Array; }
            set
            { this.Value = value; }
        }
        public bool IsArray
        {
            get
            {
                if (_value == null)
                    return false;
                return _value.GetType().IsArray;
            }
        }
        public PropertyBag ValueAsPropertyBag
        {
            get { return _value as PropertyBag; }
            // Null is ignored, so this setter cannot clear the value.
            set
            {
                if (value == null || value == _value)
                    return;
                _value = value;
                NotifyPropertyChanged(() => ValueAsPropertyBag);
                NotifyPropertyChanged(() => ValueType);
                NotifyPropertyChanged(() => ValueTypeName);
            }
        }

        public Type ValueType
        {
            get
            {
                if (_value != null)
                    return _value.GetType();
                return null;
            }
        }
        [DataMemberAttribute(EmitDefaultValue = false)]
        public string ValueTypeName
        {
            get
            {
                if (!string.IsNullOrEmpty(_valueTypeName))
                    return _valueTypeName;
                Type t = this.ValueType;
                if (t == null)
                    return "";
                else
                {
                    string ret;
                    try
                    {
                        ret = t.Name;
                    }
                    catch (Exception)
                    {
                        ret = "#couldn't get type name";
                    }
                    return ret;
                }

            }
            // A set name is kept; without one the name comes from the runtime type of the current
            // value, and is empty when that value is null.
            set
            {
                if (value == _valueTypeName)
                    return;
                _valueTypeName = value;
                NotifyPropertyChanged(() => ValueTypeName);
            }
        }
        public virtual TypeCode ValueTypeCode
        {
            get
            {
                if (_value != null)
                    return System.Type.GetTypeCode(_value.GetType());
                // A null value reports Object, the same code as any class without its own type
                // code.
                return TypeCode.Object;
            }
        }
        [DataMemberAttribute()]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (value == _isReadOnly)
                    return;
                _isReadOnly = value;
                NotifyPropertyChanged(() => IsReadOnly);
            }
        }
        private void NotifyValueChanged()
        {
            // One event with a null name tells listeners that every property may have changed.
            NotifyPropertyChanged(null); //this way we notify for all changes because value changed
        }
        [DataMemberAttribute(EmitDefaultValue = false,Order = 9)]
        virtual public string ValueAsString
        {
            get
            {
                if (_value == null)
                    return string.Empty;
                try
                {
                    return _value.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            set
            {
                // A node holding children cannot be overwritten as text. Otherwise the string
                // replaces the value, so ValueType becomes String even if it was a number before.
                if (_value is PropertyBag)
                    return;
                _value = value;
                NotifyValueChanged();
            }
        }
        public virtual int? ValueAsInt
        {
            get
            {
                if (_value == null)
                    return null;
                int i;
                // Parses the ToString text, so a stored string "42" gives 42, while 3.5 or true
                // gives null.
                if (int.TryParse(_value.ToString(), out i))
                    return i;
                return null;
            }
            set
            {
                // Casting makes a new box, so this is true only when both are null; any other
                // assignment is treated as a change.
                if ((object)value == _value)
                    return;
                _value = value;
                NotifyValueChanged();
            }
        }
        public virtual double? ValueAsDouble
        {
            get
            {
                if (_value == null)
                    return null;
                double d;
                // The text is parsed under the current culture, so the same stored string can give
                // different numbers on different machines.
                if (Double.TryParse(_value.ToString(), out d))
                    return d;
                return null;
            }
            set
            {
                if ((object)value == _value)
                    return;
                _value = value;
                NotifyValueChanged();
            }
        }
        public virtual bool? ValueAsBoolean
        {
            get
            {
                if (_value == null)
                    return null;
                bool b;
                // bool.TryParse accepts only "True" or "False", ignoring case and surrounding
                // white space; "1" or "yes" gives null.
                if (!bool.TryParse(_value.ToString(), out b))
                    return null;
                return b;
            }
            set
            {
                if ((object)value == _value)
                    return;
                _value = value;
                NotifyValueChanged();
            }
        }
        public bool IsBoolean
        {
            get
            {
                if (Value == null)
                    return false;
                // True only for a boxed bool, not for the string "true".
                return (Value is bool);
            }
        }
        /// <summary>
        /// Accepts only digits, white space and the first character of the current decimal
        /// separator, in any order or count. A sign or exponent gives false, so "-3" gives false.
        /// </summary>
        public bool IsNumber()
        {
            if (_value == null)
                return false;
            string text = _value.ToString();
            if (text.Length == 0)
            {
                return false;
            }
            text = text.Trim();

            CultureInfo culture = CultureInfo.CurrentCulture;
            //Get the char that is the current a valid decimal seperator
            char sep = culture.NumberFormat.NumberDecimalSeparator[0];
            foreach (char item in text.ToCharArray())
            {
                if (char.IsWhiteSpace(item))
                {
                    continue;
                }
                if (item == sep)
                {
                    continue;
                }
                if (!char.IsDigit(item))
                    return false;
            }
            return true;
        }
        public void SetValueEqual2Name()
        {
            Value = Name;
        }
        public bool IsXmlAttribute
        {
            // A node with children is never reported as an attribute, whatever the flag says.
            get { return _isXmlAttribute && Children == null; }
            set { _isXmlAttribute = value; }
        }
        public override string ToString()
        {
            string str = "";
            // Name "Age" with value 42 gives "Age=42"; a null or empty value leaves just "Age=".
            if (!string.IsNullOrEmpty(_name))
                str = _name + ObjProperty.const_default_assign_string;
            if (!string.IsNullOrEmpty(ValueAsString))
                str += _value;
            return str;
        }
        [DataMemberAttribute(EmitDefaultValue = false)]
        public PropertyBag Children
        {
            get { return _value as PropertyBag; }
            set
            {
                if (value == null || value == _value)
                    return;
                _value = value;
                NotifyValueChanged();
            }
        }
        public bool HasChildren
        { get { return Children != null; } }

        public bool IsSimpleValue
        {
            get
            { return Children == null; }
        }
        public ObjProperty Parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent)
                    return;
                _parent = value;
                NotifyPropertyChanged(() => Parent);
                NotifyPropertyChanged(() => Path);
            }
        }
        public string Path
        {
            get
            {
                // A root named A gives "\A", and a child B under it gives "\A\B". Each read walks
                // every parent.
                if (_parent == null)
                    return "\\" + _name;
                return _parent.Path + "\\" + _name;
            }
        }
        public ObjProperty FindItem(ObjProperty item)
        {
            //search in the first level
            if (item == this)
                return this;
            // Matching is by reference. A null item, or a node without children, gives null.
            if (item == null || Children == null)
                return null;
            // Direct children are checked before descending; deeper levels are then searched
            // depth-first in child order.
            ObjProperty child = Children.FirstOrDefault(i => i == item);
            if (child != null)
                return child;
            // search in secondary level
            foreach (ObjProperty sub_item in Children)
            {
                child = sub_item.FindItem(item);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
        ///<summary>
        ///search all Children recursively the the properies that are named BN s any PropertyBag
        ///returns a list of alll founded PropertyBags
        ///</summary>
        public List<PropertyBag> PropertyBagNamedList(string propertyBagName)
        {
            // Name comparison is exact and case-sensitive. This node's bag comes first, then
            // matches from descendants in child order.
            List<PropertyBag> list = new List<PropertyBag>();
            PropertyBag parent_properties = Children;
            if (_name == propertyBagName && Children != null)
                list.Add(Children);
            if (parent_properties != null)
            {
                foreach (ObjProperty p in parent_properties)
                {
                    list.AddRange(p.PropertyBagNamedList(propertyBagName));
                }
            }
            return list;
        }
        public List<ObjProperty> SearchList(string filterName, string filterValue)
        {
            List<ObjProperty> list = new List<ObjProperty>();
            PropertyBag parent_properties = Children;
            // Matching is a case-insensitive substring test. With a value filter, only nodes
            // without children can match, and a leaf must match on both filters unless its name is
            // empty. Empty filters match nothing, but every descendant is still visited.
            string item_name = string.IsNullOrEmpty(filterName) ? "" : filterName.ToLower();
            string item_value = string.IsNullOrEmpty(filterValue) ? "" : filterValue.ToLower();
            string this_name = string.IsNullOrEmpty(_name) ? "" : _name.ToLower();
            string this_value = Children == null ? ValueAsString.ToLower() : "";
            bool compare_value = !string.IsNullOrEmpty(item_value);
            bool compare_name = !string.IsNullOrEmpty(item_name);
            bool search_both = (Children == null) && compare_value;
            bool search_use_name = (!string.IsNullOrEmpty(this_name)) && compare_name;
            bool search_both_name_value = search_both && search_use_name;
            if (search_both_name_value)
            {
                if (this_name.Contains(item_name) && compare_value && this_value.Contains(item_value))
                    list.Add(this);
            }
            else if (search_both)
            {
                if (this_value.Contains(item_value)) //only value 
                    list.Add(this);
            }
            else if (search_use_name && !compare_value)
            {
                if (this_name.Contains(item_name))
                    list.Add(this);
            }
            if (parent_properties != null)
            {
                foreach (ObjProperty p in parent_properties)
                {
                    list.AddRange(p.SearchList(filterName, filterValue));
                }
            }
            return list;
        }

        ///<summary>
        ///convert an object to a PropertyBag of all properties that are readble
        ///</summary>
        public static PropertyBag Object2PropertyBag(object obj, string name, ObjProperty parent)
        {
            // A null object, or a type whose properties cannot be read, gives an empty bag with
            // the given name.
            PropertyBag pb_new = new PropertyBag(name);
            if (obj == null)
                return pb_new;
            IEnumerable<PropertyInfo> list;
            try
            {
                list = ReflectionHelpers.GetPublicPropertiesForTypeHierarchy(obj.GetType());
            }
            catch (Exception)
            {
                return pb_new;
            }
            foreach (PropertyInfo item in list)
            {
                ParameterInfo[] indexer_parameters = item.GetIndexParameters();
                if (indexer_parameters != null && indexer_parameters.Length > 0) //it is not supporte because we can't enumerate for indexes
                    continue;
                object value = null;
                try
                {
                    value = item.GetValue(obj, null);
                }
                catch (Exception ex)
                {
                    // A throwing getter does not stop the walk; its value becomes this message
                    // text.
                    value = "could not get value: " + ex.Message;
                }
                if (value == obj) //due to recursion loop ( example object= this)
                    continue;
                // Every value is passed on with transformObject set to true.
                pb_new.Add(item.Name, value, true, parent, false);
            }
            return pb_new;
        }

        public List<ObjProperty> XmlAttributes
        {
            get
            {
                // Null for a leaf, so callers must check before enumerating.
                if (Children == null)
                    return null;
                return Children.Where(i => i.IsXmlAttribute).ToList();
            }

        }
        public static PropertyBag DataReaderCurrentRecord2PropertyBag(DbDataReader reader, string name, ObjProperty parent)
        {
            PropertyBag pb_new = new PropertyBag(name);
            // Null, closed or empty readers give an empty bag. Only the current row is read and
            // the reader is not advanced; before the first Read, field access throws and the bag
            // stays empty.
            if (reader == null || reader.IsClosed || !reader.HasRows)
                return pb_new;
            int fields_count = 0;
            try
            {
                fields_count = reader.FieldCount;
                // An exception stops the loop; fields added before it are kept.
                for (int i = 0; i < fields_count; i++)
                {
                    string fld_name = reader.GetName(i);
                    string fld_value;
                    // DBNull becomes null. Any other value is stored as its ToString text,
                    // formatted under the current culture.
                    if (reader.IsDBNull(i))
                        fld_value = null;
                    else
                        fld_value = reader.GetValue(i).ToString();
                    Type fldtype = reader.GetFieldType(i);
                    pb_new.Add(new ObjProperty(fld_name, fld_value, false, parent, false) { ValueTypeName = fldtype.Name });
                }
            }
            catch (Exception)
            {
            }
            return pb_new;
        }
    }
}
