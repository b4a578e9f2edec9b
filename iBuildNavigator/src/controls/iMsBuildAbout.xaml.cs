/*
 * Modal about window whose link handler opens a blog post through shell execute, which uses the
 * default browser, and whose OK button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace iBuildNavigator.controls
{
    public partial class iMsBuildAbout : Window
    {
        public iMsBuildAbout()
        {
            InitializeComponent();
        }

        void taoffisBlog_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.software.example/blog/post/2016/04/07/Xamarin-forms-backyard-exploring-MSBuild-projects") { UseShellExecute = true });
        }
        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
