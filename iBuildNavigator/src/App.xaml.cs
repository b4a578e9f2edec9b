/*
 * Starts the application, optionally loading an MSBuild project named by the first command-line
 * argument, and holds the app-wide state the views share: one current project, one status log and
 * its view model, all static. LoadProjectFile drives a load: it raises the busy flag, gets the
 * project through iProject.GetMSBuildProject in the shared default collection, then hands it to
 * CurrentProject and retitles the main window, or shows the collected error messages. The
 * constructor stores the instance that GetInstance and Instance return.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Logging;
using Microsoft.Build.Execution;

using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region instance
        private static App _instance;

        public App()
        {
            _instance = this;
        }

        public static App GetInstance()
        {
            return _instance;
        }

        internal async Task<bool> LoadProjectFile(string fileName)
        {
            // An empty name or a missing file returns false at once, without touching the busy
            // flag or the status log.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return false;

            // The busy flag brackets only the await, so a bound view shows work while the load
            // runs on a worker task.
            _statusVm.IsBusy = true;
            Microsoft.Build.Evaluation.Project msbProject = await 
                iProject.GetMSBuildProject(fileName, iProject.DefaultProjectCollection, _status);
            _statusVm.IsBusy= false;

            if (msbProject != null)
            {
                _status.AddSuccess("Project load ok.");

                // Setting MsBuildProject unloads any previous project and starts the view
                // rebuilds, so the title is set after it from the new ProjectFileName.
                CurrentProject.MsBuildProject = msbProject;
                SetMainWindowTitle();

                return true;
            }
            else
            {
                // On failure GetMSBuildProject has added its error to _status; every error
                // collected so far is shown in one box, and nothing appears if there are none.
                string statusErrors = StatusErrorMessages;
                if (!string.IsNullOrEmpty(statusErrors))
                {
                    MessageBox.Show(statusErrors);
                }
            }

            return false;
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            if (e == null)
            {
                base.OnStartup(e);
                return;
            }

            // Only the first argument is used, and a nonexistent file just starts with no project.
            String filePath = e.Args == null || e.Args.Length == 0 ? null : e.Args[0];
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                await LoadProjectFile(filePath);
            }

            // The base handler runs after the awaited load, so the Startup event is raised with
            // the named project already loaded.
            base.OnStartup(e);
        }

        private String MainWindowTitle
        {
            get { return MainWindow == null ? "" : MainWindow.Title; }
            set
            {
                // An empty value or a missing main window leaves the title as it is.
                if (MainWindow == null || string.IsNullOrEmpty(value)) return;
                MainWindow.Title = value;
            }
        }
        #endregion

        internal static ObjectStatusVM StatusVm
        {
            get { return _statusVm; }
        }

        internal static ObjectStatus Status
        {
            get { return _status;  }
        }

        private static iProject _project = new iProject();
        private static ObjectStatus _status = new ObjectStatus();
        /// <summary>
        /// Static initializers run in textual order, so _status exists before _statusVm wraps it
        /// here; swapping the two lines would pass null.
        /// </summary>
        private static ObjectStatusVM _statusVm = new ObjectStatusVM(_status);

        private static string _mainWindowTitlebase = "";

        public void SetMainWindowTitle()
        {
            // The window's title is captured once as the base; e.g. base "Navigator" and file
            // "a.csproj" give "Navigator - a.csproj".
            if (MainWindow != null && string.IsNullOrEmpty(_mainWindowTitlebase))
                _mainWindowTitlebase = MainWindow.Title;

            // With no project loaded the title is the base alone.
            string fileName = _project.ProjectFileName;
            this.MainWindowTitle = string.IsNullOrEmpty(fileName) ? _mainWindowTitlebase : _mainWindowTitlebase + " - " + fileName;
        }

        internal static string StatusErrorMessages
        {
            get
            {
                // Each message is followed by CRLF, so errors "A" and "B" give "A\r\nB\r\n"; with
                // no errors the result is empty.
                if (_status.ErrorMessages == null || _status.ErrorMessages.Count <= 0) return "";

                string errors = "";
                foreach (StatusMessage sm in _status.ErrorMessages)
                    errors += sm.Message + "\r\n";
                
                return errors;
            }
        }

        internal static iProject CurrentProject
        {
            get { return _project; }
        }

        internal static App Instance
        {
            get { return _instance; }
        }
    }

}
