using dorsato.assemblyInfo;
using System.Windows;
using System.Windows.Controls;

namespace iBuildNavigator.controls
{
    public partial class iAboutCtrl : UserControl
    {
        public iAboutCtrl()
        {
            InitializeComponent();
            // The build time is formatted day first with a 24-hour clock, in square brackets after
            // the long version string.
            textblockVersion.Text =  "version " + ApplicationVersionInfo.LongVersionString + string.Format(" [{0:dd/MM/yyyy HH:mm:ss}]", ApplicationVersionInfo.BuildDateOfAsteriskVersion());
            text_copyright.Text = ApplicationVersionInfo.GetCopyright();
        }
        void taoffisBlog_Click(object sender, RoutedEventArgs e)
        {
            // With shell execute, a URL opens in the default browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://blog.example/post/2016/04/07/Xamarin-forms-backyard-exploring-MSBuild-projects") { UseShellExecute = true });
        }
    }
}
