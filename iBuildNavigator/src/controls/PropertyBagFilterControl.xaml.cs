/*
 * Handles a double-click on the filter grid by finding the selected ObjProperty in the
 * PropertyBagVM bound to gridMain and making that item the view model's selection.
 */
namespace iBuildNavigator.controls
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using dorsato.ToolBox;

    public partial class PropertyBagFilterControl : UserControl
    {
        public PropertyBagFilterControl()
        {
            InitializeComponent();
        }

        void datagridFilter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PropertyBagVM   vm_filter = gridMain.DataContext    as PropertyBagVM;
            if(vm_filter == null)   return;

            ObjProperty     filter    = datagridFilter.SelectedItem as ObjProperty;
            if(filter == null) return;

            PropertyBagItemVM vm_item = vm_filter.FindItem(filter, true);
            // A container item is selected itself, while any other item selects its ParentItem
            // instead.
            if(vm_item != null) vm_filter.SelectedItem = (vm_item.IsContainer ? vm_item : vm_item.ParentItem);
        }
    }
}
