/*
 * Design-time item type list with a fixed name and a sample or given project. Neither constructor
 * builds the list, so it starts empty.
 */
namespace iBuildNavigator
{
    public class iProjectItemTypeListDesignTime : iProjectItemTypeList
    {
        public iProjectItemTypeListDesignTime()
            : base()
        {
            _name = "Project item types";
            _parentProject = new iProjectDesignTime();
        }
        public iProjectItemTypeListDesignTime(iProject parent)
            : base()
        {
            _name = "Project item types";
            _parentProject = parent;
        }
    }
}
