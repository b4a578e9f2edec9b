using dorsato.root;
using dorsato.ToolBox;
using Microsoft.Build.Evaluation;

namespace iBuildNavigator
{
    /// <summary>
    /// One item definition of a project: its item type and a property tree built from it.
    /// </summary>
    public class iProjectItemDef : XObjectNotifier
    {
        protected string _key;
        protected PropertyBagContainer _itemPropertyBagContainer;

        public iProjectItemDef(string key, ProjectItemDefinition definition)
        {
            _key = key;
            _itemPropertyBagContainer = PropertyBagContainer.ParseObject(definition);
        }

        public string Key
        {
            get { return _key; }
        }
        public PropertyBag ItemPropertyBag
        {
            get { return _itemPropertyBagContainer.PropertyBag[0].Children; }
        }
    }
}
