/*
 * Presents a PropertyBagContainer to a tree view as one root PropertyBagItemVM, with selection,
 * name and value filtering, an XML export and a file-open command. Setting Container is the
 * central step: it drops the selection, rebuilds the single root item around the container's
 * PropertyBag and announces Container, Root and SelectedItem. LoadXmlFile reads an XML file with
 * comments skipped, DTDs ignored and no resolver, parses it into a container through
 * PropertyBagContainer.ParseXml and records the outcome in this object's own status log. Both
 * commands go through SelectFile, which shows a save or open dialog and then exports or loads. The
 * design-time subclass loads a sample file when constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Win32;

using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator
{
    public class PropertyBagVM : XObjectNotifier
    {
        #region Properties
        protected PropertyBagContainer _container = null;
        protected PropertyBagItemVM _rootItem = null;
        protected PropertyBagItemVM _selectedItem = null;
        /// <summary>
        /// Each view model keeps its own status log, separate from App.Status; LoadXmlFile resets
        /// it on every attempt with a path.
        /// </summary>
        protected ObjectStatusVM _objectStatus = new ObjectStatusVM(new ObjectStatus());

        /// <summary>
        /// While both filters are empty FilteredItems is null rather than a list.
        /// </summary>
        protected string _filterName = "";
        protected string _filterValue = "";
        #endregion

        #region Command implementation
        private ICommand _exportToXmlCommand = null;
        private ICommand _openFileCommand = null;
        #endregion

        public PropertyBagVM()
        {
        }

        public String FilterName
        {
            get { return _filterName; }
            set
            {
                if (value == _filterName) return;

                _filterName = value;
                NotifyPropertyChanged<string>(() => FilterName);

                // FilteredItems is computed on each read, so a filter change only has to announce
                // it.
                NotifyPropertyChanged<IList<ObjProperty>>(() => FilteredItems);
            }
        }

        public String FilterValue
        {
            get { return _filterValue; }
            set
            {
                if (value == _filterValue) return;

                _filterValue = value;
                NotifyPropertyChanged<string>(() => FilterValue);

                NotifyPropertyChanged<IList<ObjProperty>>(() => FilteredItems);
            }
        }

        private void ExportToXmlFile(string exportFilePath)
        {
            // With no container, no path or no XML element nothing is written; XElement.Save
            // replaces an existing file at the path.
            if (_container == null || string.IsNullOrEmpty(exportFilePath)) return;

            XElement xeRoot = _container.ToXmlElement();
            if (xeRoot == null) return;

            xeRoot.Save(exportFilePath);
        }

        public ObjectStatusVM Status
        {
            get { return _objectStatus; }
        }

        public String CurrentDirectory
        {
            get
            {
                // Read on every access, so it follows the process working directory as it changes.
                return Directory.GetCurrentDirectory();
            }
        }

        /// <summary>
        /// Gets or sets the property bag container.
        /// </summary>
        /// <value>The property bag container.</value>
        public PropertyBagContainer Container
        {
            get { return _container; }
            internal set
            {
                if (value == _container) return;

                // The old selection is dropped without clearing its IsSelected, since ReBuildList
                // replaces the whole tree it belongs to.
                _selectedItem = null;

                _container = value;

                // ReBuildList sets _rootItem directly, bypassing Root's setter and its equality
                // check, which is why Root is announced again below.
                ReBuildList();

                NotifyPropertyChanged<PropertyBagContainer>(() => Container);
                NotifyPropertyChanged<PropertyBagItemVM>(() => Root);
                NotifyPropertyChanged<PropertyBagItemVM>(() => SelectedItem);
            }
        }

        /// <summary>
        /// Gets or sets the root item.
        /// </summary>
        /// <value>The root item.</value>
        public PropertyBagItemVM Root
        {
            get { return _rootItem; }
            set
            {
                // Unlike Container, replacing Root leaves _selectedItem as it is, though
                // SelectedItem is announced again.
                if (value == _rootItem) return;

                _rootItem = value;

                NotifyPropertyChanged<PropertyBagItemVM>(() => Root);
                NotifyPropertyChanged<PropertyBagItemVM>(() => SelectedItem);
            }
        }

        public PropertyBagItemVM SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value == _selectedItem) return;

                // The old item is unmarked and the new one marked, so among items selected through
                // this setter at most one carries IsSelected.
                if (_selectedItem != null) _selectedItem.IsSelected = false;

                _selectedItem = value;
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;

                    // Every ancestor is expanded so the selected item is visible in the tree.
                    ExpandParentNodes(_selectedItem);
                }

                NotifyPropertyChanged<PropertyBagItemVM>(() => SelectedItem);
            }
        }

        private void ExpandParentNodes(PropertyBagItemVM item)
        {
            // Walks ParentItem links from the item's parent up to the top, leaving the item itself
            // unchanged; a null item expands nothing.
            for (PropertyBagItemVM pbi = item == null ? null : item.ParentItem; pbi != null; pbi = pbi.ParentItem)
            {
                pbi.IsExpanded = true;
            }
        }
        public IList<ObjProperty> FilteredItems
        {
            get
            {
                // Null, not an empty list, comes back when there is no tree or both filters are
                // empty; otherwise the search runs over the root node on every read.
                if (_container == null || _rootItem == null || _rootItem.Node == null ||
                    (string.IsNullOrEmpty(_filterName) && string.IsNullOrEmpty(_filterValue))) return null;

                return _rootItem.Node.SearchList(_filterName, _filterValue);
            }
        }

        /// <summary>
        /// Finds the item.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="expandParentItems">if set to <c>true</c> [expand parent items].</param>
        /// <returns></returns>
        public PropertyBagItemVM FindItem(ObjProperty dataItem, bool expandParentItems)
        {
            // With no data item or no tree the search is skipped and null returned; otherwise the
            // root item does the search.
            if (dataItem == null || _rootItem == null) return null;

            return _rootItem.FindDataItem(dataItem, expandParentItems);
        }

        private void ReBuildList()
        {
            // The root is cleared first so a null container or bag leaves no stale tree; those
            // early returns skip the notifications here, but the Container setter still raises
            // Root.
            _rootItem = null;

            if (_container == null) return;
            PropertyBag rootNode = _container.PropertyBag;
            if (rootNode == null) return;

            // The root wraps the whole bag as the value of one ObjProperty named after the
            // container, so the tree shows the container as a single top node, expanded.
            ObjProperty item = new ObjProperty(_container.Name, null);
            item.Value = _container.PropertyBag;

            _rootItem = new PropertyBagItemVM(this, null, item);
            _rootItem.IsExpanded = true;

            NotifyPropertyChanged<IList<PropertyBagItemVM>>(() => Containers);
            NotifyPropertyChanged<PropertyBagItemVM>(() => Root);
        }

        public IList<PropertyBagItemVM> Containers
        {
            get
            {
                if (_rootItem == null) return null;

                // Built anew on each read as a one-element list, so a bound list shows the root as
                // its only top entry.
                List<PropertyBagItemVM> items = new List<PropertyBagItemVM>();
                items.Add(_rootItem);

                return items;
            }
        }

        #region Object status 
        private void AddStatusMessage(string message, StatusFinal status)
        {
            // Only the three listed states add a message; any other StatusFinal value returns
            // before the Status notification.
            switch (status)
            {
                case StatusFinal.inError: _objectStatus.AddError(message); break;

                case StatusFinal.warning: _objectStatus.AddWarning(message); break;

                case StatusFinal.ok: _objectStatus.AddSuccess(message); break;

                default: return;
            }

            NotifyPropertyChanged<ObjectStatusVM>(() => Status);
        }

        private void AddErrorMessage(string message)
        {
            AddStatusMessage(message, StatusFinal.inError);
        }
        private void AddWarningMessage(string message)
        {
            AddStatusMessage(message, StatusFinal.warning);
        }
        private void AddSuccessMessage(string message)
        {
            AddStatusMessage(message, StatusFinal.ok);
        }

        #endregion

        /// <summary>
        /// Load xml file for parsing
        /// </summary>
        /// <param name="xmlFilePath">path to xml file</param>
        protected void LoadXmlFile(string xmlFilePath)
        {
            if (string.IsNullOrEmpty(xmlFilePath)) return;

            // The reset comes after the empty-path check, so an empty path keeps the previous
            // messages while every real attempt starts clean.
            _objectStatus.Reset();

            if (!File.Exists(xmlFilePath))
            {
                AddErrorMessage(string.Concat("File not found : ", xmlFilePath));
                return;
            }

            // xml DOM data source
            StreamReader reader = null;
            XDocument xDoc = null;

            // The task state goes from running to inError on either failure below, or to success
            // after parsing.
            _objectStatus.StatusObject.Status = ObjectTaskStatus.running;

            try
            {
                reader = new StreamReader(xmlFilePath);
            }
            catch (Exception e)
            {
                AddErrorMessage(e.Message);
                _objectStatus.StatusObject.Status = ObjectTaskStatus.inError;
                return;
            }

            try
            {
                // Comments are skipped, DTDs are ignored rather than processed, and a null
                // resolver means no external entity or schema is fetched.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;

                using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                    xDoc = XDocument.Load(xmlReader, LoadOptions.None);
            }
            catch (Exception e)
            {
                AddErrorMessage(e.Message);
                _objectStatus.StatusObject.Status = ObjectTaskStatus.inError;
                return;
            }
            finally
            {
                // The stream is closed on every path, including a failed parse; disposing the
                // XmlReader does not close it because these settings leave CloseInput false.
                reader.Close();
            }

            // Setting Container rebuilds the tree and notifies, so the view updates before the
            // success message is added.
            Container = PropertyBagContainer.ParseXml(xDoc.Root, true);

            _objectStatus.StatusObject.Status = ObjectTaskStatus.success;
            AddSuccessMessage(string.Concat("File parse ok (", xmlFilePath, ")"));
        }

        #region Commands
        public ICommand ExportToXmlCommand
        {
            get
            {
                if (_exportToXmlCommand == null)
                {
                    // Created on first read and reused after that, so every binding shares one
                    // command instance.
                    _exportToXmlCommand = new CommandExecuter(
                        // The execute method
                        () => { SelectFile(true); },
                        // The can execute method
                        () => this.CanExportToXml());
                }
                return _exportToXmlCommand;
            }
        }

        private bool CanExportToXml()
        {
            // Export is enabled only while a container is loaded.
            return (_container != null);
        }

        public ICommand OpenFileCommand
        {
            get
            {
                if (_openFileCommand == null)
                {
                    _openFileCommand = new CommandExecuter(
                        // The execute method
                        () => { SelectFile(false); },
                        // The can execute method
                        () => this.CanOpenFile());
                }
                return _openFileCommand;
            }
        }

        private bool CanOpenFile()
        {
            return true;
        }
        #endregion

        private void SelectFile(bool exportToXml)
        {
            // Both dialogs are built on each call with the same filter and default extension; only
            // the one chosen by exportToXml is shown.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.FileName = openFileDialog.FileName = "";

            // Set filter for file extension and default file extension
            saveFileDialog.DefaultExt = openFileDialog.DefaultExt = ".xml";
            // The first entry matches .xml, .xaml, .xsd, .wsdl and .config files; the second
            // matches every file.
            openFileDialog.Filter = saveFileDialog.Filter = "xml files (.xml,.wsdl,.xsd,.config,.xaml)|*.xml;*.xaml;*.xsd;*.wsdl;*.config|All files (*.*)|*.*";

            saveFileDialog.OverwritePrompt = true;

            openFileDialog.Title = "Xml Explorer - Open file";
            saveFileDialog.Title = "Xml Explorer - Export to Xml file";

            // Display FileDialog by calling ShowDialog method 
            bool? result = exportToXml ? saveFileDialog.ShowDialog() : openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true goes on, so cancelling or
            // closing does nothing.
            if (result == true)
            {
                // Open document 
                string filePath = exportToXml ? saveFileDialog.FileName : openFileDialog.FileName;

                if (string.IsNullOrEmpty(filePath)) return;

                if (exportToXml)
                {
                    ExportToXmlFile(filePath);
                }
                else LoadXmlFile(filePath);
            }
        }

        internal void ExpandRootNodes()
        {
            // Only the root and its direct children are expanded; deeper levels keep their state.
            if (_rootItem == null) return;
            _rootItem.IsExpanded = true;

            if (_rootItem.Children == null) return;

            foreach (PropertyBagItemVM pbi in _rootItem.Children)
                pbi.IsExpanded = true;
        }
    }

    public class PropertyBagVMDesignTime : PropertyBagVM
    {
        /// <summary>
        /// LoadXmlFile runs in the constructor, so a designer gets a filled tree when the sample
        /// file exists and an error message in Status when it does not.
        /// </summary>
        public PropertyBagVMDesignTime()
        {
            string fn = "C:\\dev.net\\gdf 2015\\gdf2015\\iSoapExplorer2015\\bin\\Debug\\sample_soap_response.xml";
            LoadXmlFile(fn);
        }
    }
}
