/*
 * Holds the items of one MSBuild item type, wrapped as iProjectItem. The list is filled from the
 * type's MSBuild project by matching item type names, and setting ParentType rebuilds it.
 * ItemsNotImported keeps only items whose property bag has an IsImported entry reading "False".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Build.Evaluation;

using dorsato.ToolBox;
using dorsato.root;

namespace iBuildNavigator
{
    public class iProjectItemList : XObjectListNotifier<iProjectItem>
    {

        #region private fields

        /// <summary>
        /// Name of the property bag entry that ItemsNotImported checks.
        /// </summary>
        private const String _IsImportedPropertyName = "IsImported";
        
        #endregion

        #region constructors

        protected string _name;
        /// <summary>
        /// Gets the associated msbuild item type.
        /// </summary>
        protected iProjectItemType _parentType;
        
        public iProjectItemList()
            : base()
        {
            
        }
        /// <summary>
        /// Only stores the fields; the list stays empty until BuildItemList runs or ParentType is
        /// set to a different value.
        /// </summary>
        public iProjectItemList(iProjectItemType parentType, string name )
            : base()
        {
            _name = name;
            _parentType = parentType;
        }


        #endregion

        /// <summary>
        /// Gets the associated msbuild item type.
        /// </summary>
        public iProjectItemType ParentType
        {
            get
            {
                return _parentType; 
            }
            set
            {
                if (value == _parentType) return;
                _parentType = value;

                // Rebuilds before announcing, so a binding that reacts to ParentType already sees
                // the new items.
                BuildItemList(_parentType);

                NotifyPropertyChanged(() => this.ParentType);
            }
        }

        /// <summary>
        /// Returns the item type name.
        /// </summary>
        public String Name
        {
            get
            {
                return _name;

            }
            set
            {
                if (value == _name) return;
                _name = value;
                NotifyPropertyChanged(() => this.Name );
            }
        }

        /// <summary>
        /// Retrieves the list of project items not imported.
        /// </summary>
        public List<iProjectItem> ItemsNotImported
        {
            get
            {
                // Leaves out items with no bag, with no IsImported entry, or with any other value;
                // the string comparison is case-sensitive.
                return this.Where(i => i.ItemPropertyBag != null && i.ItemPropertyBag.FirstOrDefault(p => p.Name == _IsImportedPropertyName && p.ValueAsString == "False") != null).ToList();
            }
        }

        /// <summary>
        /// Builds the list from the msbuild item metadata.
        /// </summary>
        /// <param name="itemType"></param>
        internal void BuildItemList( iProjectItemType itemType)
        {
            lock (_syncLock)
            {
                // Cleared before the null checks, so a null type or a type with no project leaves
                // the list empty.
                Clear();


                var msProj = itemType == null ? null : itemType.MsBuildProject;
                if (msProj == null) return;

                // ItemsIgnoringCondition includes items whose MSBuild conditions would be false.
                // The type name is matched with a case-sensitive equality check.
                var items = msProj.ItemsIgnoringCondition.Where(i => i.ItemType == itemType.Name);

                foreach (var item in items)
                {
                    Add(new iProjectItem(item));
                }

            }
        }

    }
}
