/*
 * Wraps one MSBuild Project for the views. On each project change it unloads the previous one from
 * its collection and rebuilds, on worker tasks, three PropertyBagVM trees (items by type, items
 * not imported, item definitions plus conditioned property values), a flat list of items not
 * imported and a scan of the project folder. The item-type and item-definition lists are linked
 * back to this object and read under their SyncLock while the trees are built. GetMSBuildProject
 * loads a project file into a given collection on a worker task, logs a load exception to a status
 * object and returns null. A design-time subclass loads a fixed project file for the designer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.Build.Framework;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Logging;
using Microsoft.Build.Execution;

using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator
{
    public class iProject : XObjectNotifier
    {
        /// <summary>
        /// Static, so one collection is shared by every iProject and created lazily by
        /// DefaultProjectCollection with builds disabled and dirty marking off.
        /// </summary>
        protected static ProjectCollection _collection;

        // Micro soft objects
        protected Project _project;

        /// <summary>
        /// These lists are created once and kept; the setters below swap or clear them, and
        /// ParentProject links them back to this object.
        /// </summary>
        protected iProjectItemTypeList _itemTypes = new iProjectItemTypeList();
        protected iProjectPropertyList _properties = new iProjectPropertyList();
        protected iProjectItemDefList _itemDefinitions = new iProjectItemDefList();

        /// <summary>
        /// The view models live as long as this object and rebuilds replace only their Container,
        /// so bindings to them stay valid across project changes.
        /// </summary>
        protected PropertyBagVM _treeDefPropertyBag = new PropertyBagVM();
        protected PropertyBagVM _treePropertyBag = new PropertyBagVM();

        protected List<iProjectItem> _itemsNotImported = new List<iProjectItem>();
        protected PropertyBagVM _itemsNotImportedBag = new PropertyBagVM();

        protected iFolder _projectRootFolder = null;

        public iProject()
        {
            init_instance();
        }

        public iProject(Project project)
        {
            _project = project;

            init_instance();
        }

        /// <summary>
        /// Sets static ObjProperty options: a nesting depth limit of 6, the MSBuild Project type
        /// excluded, and the project item, metadata, property, location and definition types forced
        /// in; being static, they hold for every tree built afterwards, and each new iProject
        /// reapplies them.
        /// </summary>
        private void init_instance()
        {
            // pre init
            ObjProperty.MaxNestLevel = 6;

            ObjProperty.ExcludeSystemType(typeof(Project).FullName);
            ObjProperty.ForceIncludeSystemType(typeof(ProjectItem));
            ObjProperty.ForceIncludeSystemType(typeof(ProjectMetadata));
            ObjProperty.ForceIncludeSystemType(typeof(ProjectProperty));
            ObjProperty.ForceIncludeSystemType(typeof(Microsoft.Build.Construction.ElementLocation));
            // These two are matched by assembly-qualified name strings, so they only match a
            // loaded Microsoft.Build assembly whose identity equals the one written in them.
            ObjProperty.ForceIncludeSystemType("Microsoft.Build.Collections.PropertyDictionary`1[[Microsoft.Build.Evaluation.ProjectMetadata, Microsoft.Build, Version=15.1.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a]]");
            ObjProperty.ForceIncludeSystemType("Microsoft.Build.Collections.RetrievableEntryHashSet`1[[Microsoft.Build.Evaluation.ProjectMetadata, Microsoft.Build, Version=15.1.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a]]");

            ObjProperty.ForceIncludeSystemType(typeof(ProjectItemDefinition));

            // Only two of the three lists are linked here; the MsBuildProject setter links all
            // three.
            _itemTypes.ParentProject = this;
            _properties.ParentProject = this;
        }

        /// <summary>
        /// Gets the default project collection.
        /// </summary>
        /// <value>The default project collection.</value>
        public static ProjectCollection DefaultProjectCollection
        {
            get
            {
                if (_collection == null)
                {
                    _collection = new ProjectCollection();

                    _collection.IsBuildEnabled = false;
                    _collection.DisableMarkDirty = true;
                }

                return _collection;
            }
        }

        /// <summary>
        /// Gets or sets the ms build project.
        /// </summary>
        /// <value>The ms build project.</value>
        public Project MsBuildProject
        {
            get { return _project; }
            set
            {
                // Setting the same project again is a no-op, so it is neither unloaded nor
                // rebuilt.
                if (value == _project) return;

                // The previous project is unloaded from its own collection before the swap,
                // whatever the new value is, including null.
                if (_project != null) _project.ProjectCollection.UnloadProject(_project);

                _project = value;

                if (_itemTypes != null) _itemTypes.ParentProject = this;
                if (_properties != null) _properties.ParentProject = this;
                if (_itemDefinitions != null) _itemDefinitions.ParentProject = this;

                // Each rebuild is async void: it starts a worker task and returns at its first
                // await, so the notifications below fire before the trees are filled; each tree is
                // announced later by its own Container setter.
                RebuildProjectTree();
                RebuildNotImportedItemList();
                RebuildNotImportedItemsTree();
                ReBuildItemDefinitionTree();

                NotifyPropertyChanged<Project>(() => MsBuildProject);

                NotifyPropertyChanged<iProjectItemTypeList>(() => ItemTypeList);

                NotifyPropertyChanged<iProjectPropertyList>(() => ProjectProperties);

                NotifyPropertyChanged<PropertyBagVM>(() => ProjectTreePropertyBagVm);
                NotifyPropertyChanged<iProjectItemDefList>(() => ItemDefinitionList);

                NotifyPropertyChanged<List<iProjectItem>>(() => ItemsNotImportedFlatList);
                NotifyPropertyChanged<PropertyBagVM>(() => ItemsNotImportedTreePropertyBagVm);

                // The folder scan runs on the thread pool and is not awaited; it raises
                // iProjectRootFolder when it ends.
                Task.Run(() => RebuildRootFileFolder());
            }
        }

        /// <summary>
        /// Gets or sets the project properties.
        /// </summary>
        /// <value>The project properties.</value>
        public iProjectPropertyList ProjectProperties
        {
            get { return _properties; }
            set
            {
                if (value == _properties) return;

                // A null value empties the current list in place instead of storing null, so this
                // setter never makes the getter return null.
                if (value == null) _properties.Clear();
                else _properties = value;

                NotifyPropertyChanged<iProjectPropertyList>(() => ProjectProperties);
            }
        }

        /// <summary>
        /// Gets or sets the item type list.
        /// </summary>
        /// <value>The item type list.</value>
        public iProjectItemTypeList ItemTypeList
        {
            get { return _itemTypes; }
            set
            {
                if (value == _itemTypes) return;

                if (value == null) _itemTypes.Clear();
                else _itemTypes = value;

                NotifyPropertyChanged<iProjectItemTypeList>(() => ItemTypeList);
            }
        }

        /// <summary>
        /// Gets the item definition list.
        /// </summary>
        /// <value>The item definition list.</value>
        public iProjectItemDefList ItemDefinitionList
        {
            get { return _itemDefinitions; }
        }

        /// <summary>
        /// Gets the name of the project file.
        /// </summary>
        /// <value>The name of the project file.</value>
        public String ProjectFileName
        {
            get
            {
                return _project == null ? "" : Path.GetFileName(_project.FullPath);
            }
        }

        public String ProjectRootFolderPath
        {
            get
            {
                // Without a project the path is "." plus the platform separator, e.g. ".\" on
                // Windows, so a scan would start from the current directory.
                return _project == null ? "." + Path.DirectorySeparatorChar : _project.DirectoryPath;
            }
        }

        public iFolder iProjectRootFolder
        {
            get { return _projectRootFolder; }
            set
            {
                if (value == _projectRootFolder) return;

                _projectRootFolder = value;

                NotifyPropertyChanged<iFolder>(() => iProjectRootFolder);
            }
        }

        #region ItemsNotImportedTreeView
        public PropertyBagVM ItemsNotImportedTreePropertyBagVm
        {
            get { return _itemsNotImportedBag; }
        }

        private async Task RebuildRootFileFolder()
        {
            // The field is cleared without a notification; views see the change only through the
            // notification after the scan.
            _projectRootFolder = null;
            if (_project == null) return;

            // This resets the shared App status log, so messages left by the project load are
            // cleared before the scan reports into it.
            App.Status.Reset();
            iFolder root = await iFolder.ScanRootFolder(this.ProjectRootFolderPath, App.Status);

            if (root != null)
            {
                root.IsExpanded = true;
                // The scanned folder becomes the only child of a new iFolder, so a tree bound to
                // that folder's Children shows the project folder as its single top node,
                // expanded.
                _projectRootFolder = new iFolder();
                _projectRootFolder.Children = new iFileElementList(null);
                _projectRootFolder.Children.Add(root);
            }

            this.NotifyPropertyChanged<iFolder>(() => iProjectRootFolder);
        }

        private async void RebuildNotImportedItemsTree()
        {
            // The file name is read on the calling thread, before the worker task starts.
            String fileName = ProjectFileName;
            ObjProperty rootNode = new ObjProperty(fileName, null);

            await Task.Run(() =>
            {
                rootNode.Children = new PropertyBag(fileName);
                ObjProperty node;

                // The type list is read under its lock, since a new project rebuilds it meanwhile.
                lock (ItemTypeList.SyncLock)
                foreach (iProjectItemType itemType in ItemTypeList)
                {
                    PropertyBag notImportedItems = itemType.ItemsNotImportedBag;
                    // Types with no items not imported get no node, so the tree only lists types
                    // that have some.
                    if (notImportedItems == null || notImportedItems.Count <= 0) continue;

                    node = new ObjProperty(itemType.Name, rootNode);
                    node.Children = notImportedItems;

                    rootNode.Children.Add(node);
                } // EO foreach

                // The container gets its bag before the view model takes it, since the view
                // model builds its tree when the container is set.
                _itemsNotImportedBag.Container = new PropertyBagContainer(fileName) { PropertyBag = rootNode.Children };
            }   );
        }
        #endregion

        #region ItemsNotImportedFlatList
        /// <summary>
        /// Gets the items not imported flat list.
        /// </summary>
        /// <value>The items not imported flat list.</value>
        public List<iProjectItem> ItemsNotImportedFlatList
        {
            get { return _itemsNotImported; }
        }

        protected async void RebuildNotImportedItemList()
        {
            await Task.Run(() =>
            {
                // A new list is filled and then swapped in, so a reader of the old list never sees
                // it change and two refills never share one list.
                List<iProjectItem> itemsNotImported = new List<iProjectItem>();

                lock (ItemTypeList.SyncLock)
                foreach (iProjectItemType itemType in ItemTypeList)
                {
                    List<iProjectItem> items = itemType.ItemsNotImported;
                    if (items == null || items.Count <= 0) continue;

                    itemsNotImported.AddRange(items);
                } // EO foreach

                _itemsNotImported = itemsNotImported;
            }  );

            // Raised after the await, so it reports the list the worker has just swapped in.
            NotifyPropertyChanged<List<iProjectItem>>(() => ItemsNotImportedFlatList);
        }
        #endregion
        #region ItemDefinitionTreeView
        protected async void ReBuildItemDefinitionTree()
        {
            String fileName = ProjectFileName;
            // The project is read once here as well; it is null when the view is cleared.
            Project project = _project;
            ObjProperty rootNode = new ObjProperty(fileName, null);
            // The conditioned-properties node gets the root as parent but is added only after the
            // item definitions, so it is always the last child.
            ObjProperty nodeConditioned = new ObjProperty("ConditionedProperties", rootNode);
            nodeConditioned.Children = new PropertyBag();

            await Task.Run(() =>
            {
                rootNode.Children = new PropertyBag(fileName);

                ObjProperty node;
                lock (ItemDefinitionList.SyncLock)
                foreach (iProjectItemDef itemDef in ItemDefinitionList)
                {
                    node = new ObjProperty(itemDef.Key, rootNode);
                    node.Children = itemDef.ItemPropertyBag;

                    rootNode.Children.Add(node);
                }

                if (project != null && project.ConditionedProperties != null)
                {
                    // Conditioned properties are sorted by key; each becomes a node holding one
                    // child per possible value, each child built from the key and that value, e.g.
                    // a key with values Debug and Release gets two children.
                    foreach (KeyValuePair<String, List<String>> kvConditionedProperty in project.ConditionedProperties.OrderBy(i => i.Key))
                    {
                        node = new ObjProperty(kvConditionedProperty.Key, nodeConditioned);
                        node.Children = new PropertyBag("Values");

                        foreach (String sConValue in kvConditionedProperty.Value)
                        {
                            node.Children.Add(new ObjProperty(kvConditionedProperty.Key, sConValue, false, node));
                        }

                        nodeConditioned.Children.Add(node);
                    }
                }

                rootNode.Children.Add(nodeConditioned);

                // The container gets its bag before the view model takes it, since the view
                // model builds its tree when the container is set.
                _treeDefPropertyBag.Container = new PropertyBagContainer(fileName) { PropertyBag = rootNode.Children };
            } );
        }
        #endregion
        #region ProjectTreeView

        protected async void RebuildProjectTree()
        {
            String fileName = ProjectFileName;
            ObjProperty rootNode = new ObjProperty(fileName, null);

            await Task.Run(() =>
            {
                rootNode.Children = new PropertyBag(fileName);

                ObjProperty node;
                ObjProperty subNode;

                lock (ItemTypeList.SyncLock)
                foreach (iProjectItemType itemType in ItemTypeList)
                {
                    node = new ObjProperty(itemType.Name, rootNode);
                    rootNode.Children.Add(node);

                    foreach (iProjectItem pi in itemType.ProjectItems)
                    {
                        // Each item's bag is reparented to its type node before being hung under a
                        // node named after the item.
                        if (pi.ItemPropertyBag != null)
                            pi.ItemPropertyBag.SetParent(node);

                        subNode = new ObjProperty(pi.EvaluatedName, node);
                        subNode.Children = pi.ItemPropertyBag;

                        // The children bag is made on the first item and named after that item; a
                        // type with no items keeps null children.
                        if (node.Children == null) node.Children = new PropertyBag(pi.EvaluatedName);
                        node.Children.Add(subNode);
                    }
                }

                // The container gets its bag before the view model takes it, since the view
                // model builds its tree when the container is set.
                _treePropertyBag.Container = new PropertyBagContainer(fileName) { PropertyBag = rootNode.Children };
            } );
        }

        public PropertyBagVM ProjectTreePropertyBagVm
        {
            get { return _treePropertyBag; }
        }

        public PropertyBagVM ProjectTreeItemDefinitionPropertyBagVm
        {
            get { return _treeDefPropertyBag; }
        }
        #endregion

        public static async Task<Project> GetMSBuildProject(string projectPath, ProjectCollection collection, ObjectStatus status)
        {
            // An empty path or no collection returns null without logging anything.
            if (string.IsNullOrEmpty(projectPath) || collection == null) return null;

            string errorMessage = "";

            Project targetProject = await Task.Run<Project>(async () =>
            {
                Project project = null;

                try
                {
                    // No global properties and no tools version are passed, so the collection's
                    // defaults apply.
                    project = new Project(projectPath, null, null, collection);
                    // SkipEvaluation is set only once the constructor has returned.
                    project.SkipEvaluation = true;
                }
                catch (Exception ex)
                {
                    errorMessage = "Could not load project '" + projectPath + "\r\n" +
                        "MSBuild says:\r\n" + ex.Message;
                }

                // check has errors
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (status != null)
                    {
                        // The error is added from another pool task and awaited, so it is in
                        // status before null is returned.
                        await Task.Run(() =>
                        {
                            status.AddError(errorMessage);
                        });
                    }

                    return null;
                }

                return project;
            });


            return targetProject;
        }
    }

    public class iProjectDesignTime : iProject
    {
        public iProjectDesignTime()
        {
            FillInItemData();
        }

        /// <summary>
        /// Called from the constructor, this returns at the await, so the object exists before the
        /// project is loaded; the relative file name is resolved against the current directory.
        /// </summary>
        private async void FillInItemData()
        {
            ObjectStatus status = App.Status;

            Project project = await iProject.GetMSBuildProject(
                @"iBuildNavigator-test.csproj",
                iProject.DefaultProjectCollection, status);
            
            // The field is set directly, so none of the MsBuildProject setter's rebuilds or
            // notifications run here.
            if (project != null) _project = project;

            this._itemTypes.ParentProject = this;
            this._properties.ParentProject = this;

            // The root folder comes from iFolderDesignTime rather than from a folder scan.
            this._projectRootFolder = new iFolderDesignTime();
        }
    }
}
