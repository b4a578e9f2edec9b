/*
 * Lets a double click in the values grid move the selection of the bound PropertyBagVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour iProjectItemTreeControl.xaml
    /// </summary>
    public partial class iProjectItemTreeControl : UserControl
    {
        public iProjectItemTreeControl()
        {
            InitializeComponent();
        }

        private void gridValues_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = this.DataContext as PropertyBagVM;
            if (vm == null) return;

            var v = datagridValues.SelectedItem as PropertyBagItemVM;
            if (v == null) return;

            // A container row becomes the selected item, drilling into it; a leaf row selects its
            // parent instead, so the view shows the bag that holds the row.
            vm.SelectedItem = v.IsContainer ? v : v.ParentItem;
        }
    }
}
