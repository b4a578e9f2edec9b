/*
 * Wraps one MSBuild ProjectProperty for display. Name and EvaluatedValue read straight through to
 * it, and the constructor parses it once into a PropertyBagContainer, which also becomes the
 * Container of a PropertyBagVM for a tree view.
 */
using dorsato.root;
using dorsato.ToolBox;
using Microsoft.Build.Evaluation;

namespace iBuildNavigator
{
    /// <summary>
    /// Wraps one MSBuild project property and exposes its name, evaluated value and a property
    /// tree built from it.
    /// </summary>
    public class iProjectProperty : XObjectNotifier
    {
        protected ProjectProperty _property;
        protected PropertyBagContainer _itemPropertyBagContainer;
        protected PropertyBagVM _propertyBagVm = new PropertyBagVM();

        /// <summary>
        /// Leaves _property and the container null, so Name, EvaluatedValue and ItemPropertyBag
        /// return null and the VM gets no container.
        /// </summary>
        public iProjectProperty()
        {
        }
        public iProjectProperty(ProjectProperty property)
        {
            _property = property;
            BuildItemPropertyBag();
        }

        public string Name
        {
            get { return _property == null ? null : _property.Name; }
        }
        public string EvaluatedValue
        {
            get { return _property == null ? null : _property.EvaluatedValue; }
        }
        public PropertyBagVM ItemPropertyBagVm
        {
            get { return _propertyBagVm; }
        }
        public PropertyBag ItemPropertyBag
        {
            // The parsed container's first item stands for the property itself, and its children
            // hold the property's members, such as UnevaluatedValue and IsImported.
            get { return _itemPropertyBagContainer != null && _itemPropertyBagContainer.PropertyBag != null ? _itemPropertyBagContainer.PropertyBag[0].Children : null; }
        }

        private void BuildItemPropertyBag()
        {
            _itemPropertyBagContainer = PropertyBagContainer.ParseObject(_property);
            // This reads Name, so _property must be set before this method runs. The top bag takes
            // the property's name.
            _itemPropertyBagContainer.PropertyBag.Name = Name;
            _propertyBagVm.Container = _itemPropertyBagContainer;
        }
    }
}
