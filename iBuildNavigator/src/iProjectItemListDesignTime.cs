/*
 * Design-time item list that fills itself with three sample items, numbered 1 to 3, instead of
 * reading a project.
 */
namespace iBuildNavigator
{
    public class iProjectItemListDesignTime : iProjectItemList
    {
        public iProjectItemListDesignTime()
            : base( )
        {
            _parentType = new iProjectItemTypeDesignTime();
            CreateList();
        }
        public iProjectItemListDesignTime(iProjectItemType parent)
            : base(parent, null)
        {
            _parentType = parent;
            CreateList();
        }
        /// <summary>
        /// Clears first, so repeated calls still leave exactly three items.
        /// </summary>
        internal void CreateList()
        {
            this.Clear();

            this.Add(new iProjectItemDesignTime(1));
            this.Add(new iProjectItemDesignTime(2));
            this.Add(new iProjectItemDesignTime(3));
            
        }
    }
}
