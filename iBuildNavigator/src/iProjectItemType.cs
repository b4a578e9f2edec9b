/*
 * Models one MSBuild item type of a project: its name, its owning iProject, the list of items of
 * that type, and a property bag of the items not brought in by imports. Setting ParentProject
 * rebuilds the item list from the project, then builds the not-imported bag from that list, and
 * raises change notifications for each derived property. The design-time subclass sets the name
 * and list directly for the designer, bypassing ParentProject.
 */
using dorsato.root;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using System;
using System.Linq;
using System.Linq.Expressions;

using dorsato.ToolBox;
using System.Collections.Generic;

namespace iBuildNavigator
{
    public class iProjectItemType : XObjectNotifier
    {
        protected string _name;
        protected iProject _parentProject;
        protected iProjectItemList _projectItems = new iProjectItemList();
        protected PropertyBag _itemsNotImportedBag = new PropertyBag();

        public iProjectItemType()
        {
        }
        public iProjectItemType(iProject parentProject, string name)
        {
            _name = name;
            _projectItems.ParentType = this;
            // Name and the list's ParentType are set first because setting ParentProject rebuilds
            // at once and the bag uses Name; a null parent leaves everything empty, since the
            // setter sees no change.
            ParentProject = parentProject;
        }
        public iProjectItemList ProjectItems
        {
            get { return _projectItems; }
            internal set
            {
                if (value == _projectItems) return;

                // Null clears the current list in place instead of being stored, so this setter
                // never makes ProjectItems null.
                if (value == null)
                    _projectItems.Clear();
                else
                    _projectItems = value;
                NotifyPropertyChanged(() => ProjectItems);
            }
        }
        public Project MsBuildProject
        {
            get { return (_parentProject == null) ? null : _parentProject .MsBuildProject; }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;

                _name = value;
                NotifyPropertyChanged(() => Name);
            }
        }
        public iProject ParentProject
        {
            get { return _parentProject ; }
            set
            {
                if (value == _parentProject) return;

                _parentProject = value;
                // Order matters: the not-imported bag reads ItemsNotImported from the list that
                // was just rebuilt.
                BuildItemList();
                BuildNotImportedBag();

                NotifyPropertyChanged(() => ParentProject);
                NotifyPropertyChanged(() => MsBuildProject );
                NotifyPropertyChanged(() => ItemsNotImported);
                NotifyPropertyChanged(() => ItemsNotImportedBag);
            }
        }

        public  List<iProjectItem> ItemsNotImported { get { return _projectItems.ItemsNotImported; } }
        public PropertyBag ItemsNotImportedBag { get { return _itemsNotImportedBag; } }
        void  BuildNotImportedBag()
        {
            _itemsNotImportedBag.Clear();

            var items = ItemsNotImported;
            if (items == null || items.Count < 1) return;

            var name = Name;
            var typeNode = new ObjProperty(name, null, false);
            typeNode.Children = new PropertyBag(name);
            foreach (var item in items)
            {
                var itemNode = new ObjProperty(item.EvaluatedName, typeNode, false) { Children = item.ItemPropertyBag };
                typeNode.Children.Add(itemNode);
            }
            // The result is a new bag that holds one node per item, named by its evaluated name,
            // with the item's own property bag as children; the type node is their parent but is
            // not in the bag.
            _itemsNotImportedBag = typeNode.Children;
        }
        void BuildItemList()
        {
            if (_projectItems == null)
                _projectItems = new iProjectItemList(this , _name);

            _projectItems .Clear();

            if (_parentProject == null) return;

            _projectItems.BuildItemList(this);
        }  
    }

    public class iProjectItemTypeDesignTime : iProjectItemType
    {

        public iProjectItemTypeDesignTime()
        {
            FillInItemData();
        }
        void FillInItemData()
        {
            _name = "ItemType1" ;
            _projectItems = new iProjectItemListDesignTime(this);

        }
    }
}
