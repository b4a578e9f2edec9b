/*
 * Code-behind that only loads the markup; the control's display comes from its XAML and data
 * context.
 */
using System.Windows;
using System.Windows.Controls;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour iProjectPropertiesControl.xaml
    /// </summary>
    public partial class iProjectPropertiesControl : UserControl
    {
        public iProjectPropertiesControl()
        {
            InitializeComponent();
        }
    }
}
