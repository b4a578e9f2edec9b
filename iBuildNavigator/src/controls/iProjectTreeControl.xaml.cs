/*
 * Drives project loading from a file dialog and shows progress through the shared status view
 * model. Opening a file resets the status and flags busy while MSBuild loads asynchronously. On
 * success the project is stored on App.CurrentProject and the main window is retitled; otherwise
 * the collected error text is shown. The about button opens a modal about window owned by the main
 * window.
 */
using dorsato.root;
using Microsoft.Build.Evaluation;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;

namespace iBuildNavigator.controls
{
    /// <summary>
    /// Logique d'interaction pour iProjectTreeControl.xaml
    /// </summary>
    public partial class iProjectTreeControl : UserControl
    {
        public iProjectTreeControl()
        {
            InitializeComponent();
            statusCtrl.DataContext = App.StatusVm;
            // Messages are added on worker threads while a project loads.
            BindingOperations.EnableCollectionSynchronization(App.Status.MessageList, App.Status.MessageList.SyncLock);
            // Each keyboard focus move lets the status control collapse its message list, given
            // the new focus target.
            PreviewGotKeyboardFocus += (s, e) => statusCtrl.CollapseMessages(e.NewFocus);
        }

        async void buttonOpenProject_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "project file (c#, vb, meta...)|*.csproj;*.vbproj;*.metaproj|all files|*.*";
            dlg.FilterIndex = 0;
            var curFile = App.CurrentProject.MsBuildProject == null ? null : App.CurrentProject.MsBuildProject.FullPath;
            // The dialog starts in the folder of the project that is already loaded, if there is
            // one.
            var curDir = string.IsNullOrEmpty(curFile) ? null : System.IO.Path.GetDirectoryName(curFile);
            if (!string.IsNullOrEmpty(curDir))
                dlg.InitialDirectory = curDir;
            var result = dlg.ShowDialog(this.Parent as Window);
            if (!result.HasValue) return;

            string path = dlg.FileName;
            if (string.IsNullOrEmpty(path)) return;


            ObjectStatus status = App.Status;
            App.StatusVm.Reset();
            // IsBusy stays true for the whole await, so the busy indicator shows until the load
            // returns a project or null.
            App.StatusVm.IsBusy = true;
            var p = await iProject.GetMSBuildProject(path, iProject.DefaultProjectCollection, status);
            App.StatusVm.IsBusy = false;

            if (p != null)
            {
                status.AddSuccess("Project load ok.");
                App.CurrentProject.MsBuildProject = p;
                App.Instance.SetMainWindowTitle();
            }
            else
            {
                string errors = App.StatusErrorMessages;
                // Falls back to a generic message when the status collected no error text.
                if (string.IsNullOrEmpty(errors)) errors = "Errors while loading project file";
                MessageBox.Show(App.Instance.MainWindow, errors);
            }
        }

        void buttonAbout_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new iMsBuildAbout();
            wnd.Owner = iBuildNavigator.App.Instance.MainWindow;
            wnd.ShowDialog();
        }

    }
}
