/*
 * Mirrors a tree of ObjProperty nodes as selectable, expandable view model items. The constructor
 * builds every child item recursively from the node's Children, and each item shares the same
 * parent bag view model. Selecting an item reports it to that bag, and FindDataItem searches the
 * subtree depth-first and can expand the items along the way with the bag's help.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using dorsato.ToolBox;
using dorsato.root;

namespace iBuildNavigator
{
    public class PropertyBagItemVM : XObjectNotifier
    {
        #region fields/options
        protected bool _isSelected;
        protected bool _isExpanded;
        protected ObjProperty _node;
        protected PropertyBagVM _parentBagVm;
        protected PropertyBagItemVM _parentItem;
        /// <summary>
        /// The constructor taking a node replaces this list through CopyChildren, leaving it null
        /// for nodes without children. The parameterless constructor keeps the empty list, so
        /// IsContainer reads true there.
        /// </summary>
        protected List<PropertyBagItemVM> _children = new List<PropertyBagItemVM>();
        #endregion

        public PropertyBagItemVM()
            : base()
        {
            
        }
        /// <summary>
        /// Builds the whole subtree now: each child is constructed the same way, with this item as
        /// its parent item and the same bag.
        /// </summary>
        public PropertyBagItemVM(PropertyBagVM parentBag, PropertyBagItemVM parentItem, ObjProperty node)
            : base()
        {
            _node = node;
            _parentBagVm = parentBag;
            _parentItem = parentItem;
            CopyChildren();
        }

        public ObjProperty Node
        {
            get { return _node; }
            set
            {
                if (value == _node) return;
                _node = value;
                NotifyPropertyChanged(() => this.Node);

                NotifyPropertyChanged(() => this.Children);
            }
        }

        /// <summary>
        /// Counts all descendants, not this item. Example: two children, the first holding three
        /// leaves, gives 2 + 3 = 5.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                if (_children == null) return 0;

                int cnt = _children.Count;

                foreach (var c in _children)
                    cnt += c.ItemsCount;

                return cnt;
            }
        }
        /// <summary>
        /// Counts descendants that have at least one child of their own. Example: children A with
        /// two leaves and B a leaf gives 1 for A, 0 for A's leaves and 0 for B, so 1.
        /// </summary>
        public int BagsCount
        {
            get
            {
                if (_children == null || _children.Count <= 0) return 0;

                int cnt = 0;
                foreach (var c in _children)
                {
                    if (c._children != null && c._children.Count > 0) cnt++;
                    cnt += c.BagsCount;
                }

                return cnt;
            }
        }

        /// <summary>
        /// Clears and drops the old list first, so a node with no child data leaves _children null
        /// and IsContainer false.
        /// </summary>
        private void CopyChildren()
        {
            if (_children != null) _children.Clear();
            _children = null;

            var dataItems = _node == null ? null : _node.Children;

            if (dataItems == null || dataItems.Count <= 0) return;

            _children = new List<PropertyBagItemVM>();
            
            foreach (var propItem in _node.Children)
            {
                _children.Add(new PropertyBagItemVM(_parentBagVm, this, propItem));
            }
        }

        /// <summary>
        /// Returns the list of child object container types,
        /// </summary>
        public IList<PropertyBagItemVM> Containers
        {
            get
            {
                if (_children == null)
                    return null;

                var cList = _children.Where( i => i.IsContainer).ToList();

                // Returns null rather than an empty list when no child is a container.
                return cList == null || cList.Count <= 0 ? null : cList;
            }
        }

        public IList<PropertyBagItemVM> Children
        {
            get
            {
                return _children;
            }
            protected set
            {
                if (value == _children) return;
                
                // A non-null value is copied with ToList, so later changes to the caller's list do
                // not reach this item.
                if (value == null) _children = null;
                else _children = value.ToList();

                NotifyPropertyChanged(() => this.Children );
                NotifyPropertyChanged(() => this.Containers);
            }
        }

        public PropertyBagItemVM ParentItem
        {
            get
            {
                return _parentItem;
            }
            set
            {
                if (value == _parentItem) return;
                _parentItem = value;
                NotifyPropertyChanged(() => this.ParentItem);
            }
        }

        public bool IsContainer
        {
            get
            {
                return _children != null;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                NotifyPropertyChanged(() => this.IsExpanded);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                NotifyPropertyChanged(() => this.IsSelected);
                
                // Only selecting updates the bag's SelectedItem; clearing IsSelected leaves it as
                // it was.
                if (_parentBagVm != null && value) _parentBagVm.SelectedItem = this;
            }
        }


        #region search utility methods etc
        /// <summary>
        /// Expands this item, then walks the data parent chain and expands each parent's view model
        /// that the bag can find.
        /// </summary>
        private void ExpandParents()
        {
            IsExpanded = true;
            if (_parentBagVm == null) return;

            for (ObjProperty parent = _node.Parent; parent != null; parent = parent.Parent)
            {
                // Passes false so the lookup does not expand parents again while this walk is
                // already doing so.
                var parentItem = _parentBagVm.FindItem(parent, false);
                if (parentItem != null) parentItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// Checks in this order: this node, a null target, direct children, then each child's
        /// subtree depth-first. On a match with expansion requested, every item on the path back up
        /// calls ExpandParents on itself.
        /// </summary>
        public PropertyBagItemVM FindDataItem(ObjProperty dataItem, bool expandParentItems)
        {
            PropertyBagItemVM vm = null;

            if (dataItem == this._node)
            {
                if (expandParentItems) ExpandParents();
                return this;
            }

            if (dataItem == null)
            {
                return null;
            }

            if (Children == null) return null;

            // Fast check of the direct children before recursing into any subtree.
            vm = Children.FirstOrDefault(i => i._node == dataItem);
            if (vm != null)
            {
                if (expandParentItems) ExpandParents();
                return vm;
            }

            foreach (var item in Children)
            {
                if( item.Node == dataItem )
                {
                    if (expandParentItems) ExpandParents();
                    return item;
                }

                // Recursion returns the first match in child order, so a node reachable twice is
                // found in the earlier branch.
                vm = item.FindDataItem(dataItem, expandParentItems);
                if (vm != null)
                {
                    if (expandParentItems) ExpandParents();
                    return vm;
                }
            }

            return null;
        }
        #endregion
    }
}
