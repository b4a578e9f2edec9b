/*
 * Hosts the main window, binds it to the shared current project, and loads a project through the
 * application object when a file, or text taken as a path, is dropped on it.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace iBuildNavigator
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            AllowDrop = true;
            Drop += MainWindow_Drop;

            // The window and its child controls inherit App.CurrentProject as their data context,
            // so what they show follows that shared project object.
            DataContext = App.CurrentProject;

            App.Instance.SetMainWindowTitle();
        }

        private async void MainWindow_Drop(object sender, DragEventArgs e)
        {

            DataObject obj = (e == null) ? null : e.Data as DataObject;
            StringCollection fileNames = (obj == null) ? null : obj.GetFileDropList();
            // Only a single dropped file is taken; dropping two or more falls through to the text
            // check.
            string file = ((fileNames != null) && fileNames.Count == 1) ? fileNames[0] : null;
            if (string.IsNullOrEmpty(file))
            {
                if (obj.ContainsText())
                    file = (string)obj.GetData(typeof(string));
            }
            if (string.IsNullOrEmpty(file)) return;

            await App.Instance.LoadProjectFile(file);

        }
    }
}
