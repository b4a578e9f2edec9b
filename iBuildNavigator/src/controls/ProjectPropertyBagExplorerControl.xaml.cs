/*
 * Code-behind that only loads the markup; init_instance and Item_GotFocus have empty bodies, so
 * what the control shows comes from its XAML and bindings.
 */
using dorsato.ToolBox ;
using System.Windows;
using System.Windows.Controls;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour ProjectPropertyBagExplorerControl.xaml
    /// </summary>
    public partial class ProjectPropertyBagExplorerControl : UserControl
    {
        public ProjectPropertyBagExplorerControl()
        {
            init_instance();
            InitializeComponent();
         }

        void init_instance()
        {
        }
   
         void Item_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
