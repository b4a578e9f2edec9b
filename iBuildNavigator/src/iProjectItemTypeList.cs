using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Build.Evaluation;

using dorsato.root;

namespace iBuildNavigator
{
    /// <summary>
    /// This class is a wrapper around the MSBuild project item list class.
    /// It expands on the project item list class with UI facilities.
    /// </summary>
    /// <remarks>This object acts a an intermitent link between the msbuild object model and the iBuildNavigator</remarks>
    public class iProjectItemTypeList : XObjectListNotifier<iProjectItemType>
    {

        /// <summary>
        /// Backing field for Name; set only through the constructor or the Name setter.
        /// </summary>
        protected String _name;
        /// <summary>
        /// Gets the project linked with this item type list.
        /// </summary>
        protected iProject _parentProject;



        public iProjectItemTypeList()
            : base()
        {

        }
        public iProjectItemTypeList(iProject parentProject, String name)
            : base()
        {
            _name = name;
            _parentProject = parentProject;
        }
        
        /// <summary>
        /// Gets the data source project for this data.
        /// </summary>
        public iProject ParentProject 
        {
            get
            {
                return _parentProject;
            }
            set
            {
                // There is no equality check here, so assigning the same project still rebuilds
                // the whole list.
                _parentProject = value;

                // The rebuild happens before the notification so bound views read the refreshed
                // types.
                BuildItemList();

                NotifyPropertyChanged(() => this.ParentProject);
            }
        }


        /// <summary>
        /// Retrieves the full list of project items not imported from dependent projects.
        /// </summary>
        public List<iProjectItem> ItemsNotImported
        {
            get
            {
                // Empty when the list has no types, never null.
                var list = new List<iProjectItem>();

                foreach (var expItemType in this)
                {
                    var tmpList = expItemType.ItemsNotImported;
                    // Each type's not-imported items are appended in the list's order, so the
                    // result follows the sorted type names.
                    if (tmpList != null)
                        list.AddRange(tmpList);
                }

                return list;
            }
        }
        
        
        
        #region build list
        internal void BuildItemList()
        {
            // Clear and refill run under one lock so no other locked access sees a partly filled
            // list.
            lock (_syncLock)
            {
                Clear();

                var p = _parentProject == null ? null : _parentProject.MsBuildProject;
                // With no parent project or no loaded project the list stays empty.
                if (p == null) return;
                var itemNames = p.ItemTypes
                    .OrderBy(s => s)
                    .ToList();

                // Each type gets the parent project, not the raw project, so it can reach back to
                // the wrapper.
                itemNames.ForEach(s => Add(new iProjectItemType(_parentProject, s)));
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the name of this item type list.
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
                NotifyPropertyChanged(() => this.Name);
            }
        }
    }
}
