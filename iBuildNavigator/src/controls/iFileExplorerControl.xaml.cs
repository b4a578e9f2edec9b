/*
 * Code-behind for a file explorer control that only loads its markup; the init_instance and
 * Item_GotFocus hooks have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;

using dorsato.root;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour iFileExplorerControl.xaml
    /// </summary>
    public partial class iFileExplorerControl : UserControl
    {
        public iFileExplorerControl()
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
