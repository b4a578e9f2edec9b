using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour iProjectItemDefTreeControl.xaml
    /// </summary>
    public partial class iProjectItemDefTreeControl : UserControl
    {

        /// <summary>
        /// Hosts the item definition tree; its content comes from the XAML bindings.
        /// </summary>
        public iProjectItemDefTreeControl()
        {
            InitializeComponent();
        }

        private void gridValues_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // As in iProjectItemTreeControl: a container row drills in, a leaf row selects its parent.
            var vm = this.DataContext as PropertyBagVM;
            var v = datagridValues.SelectedItem as PropertyBagItemVM;
            if (vm != null && v != null) vm.SelectedItem = v.IsContainer ? v : v.ParentItem;
        }
    }
}
