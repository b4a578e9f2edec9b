/*
 * Design-time project property whose property bag holds two sample string properties. The bag is
 * wrapped in a container and handed to the inherited property bag view model.
 */
namespace iBuildNavigator
{
    public class iProjectPropertyDesignTime : iProjectProperty
    {
        public iProjectPropertyDesignTime()
            : base()
        {
            FillInItemData();
        }
        public iProjectPropertyDesignTime(int listOrder)
            : base()
        {
            FillInItemData();
        }
        private void FillInItemData()
        {
            var bag = new dorsato.ToolBox.PropertyBag();
            bag.Add(new dorsato.ToolBox.ObjProperty("sampleProperty1", null, false) { Value = "Sample value1" });
            bag.Add(new dorsato.ToolBox.ObjProperty("sampleProperty2", null, false) { Value = "Sample value2" });

            _itemPropertyBagContainer = new dorsato.ToolBox.PropertyBagContainer("project property") { PropertyBag = bag };
            // Relies on the base constructor having created _propertyBagVm, since the container is
            // assigned to it directly.
            _propertyBagVm.Container = _itemPropertyBagContainer;
        }

    }
}
