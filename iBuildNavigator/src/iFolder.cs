using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using dorsato.root;

namespace iBuildNavigator
{
    /// <summary>
    /// A file or a folder of the project's folder tree.
    /// </summary>
    public class iFileElement : XObjectNotifier
    {
        protected string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                NotifyPropertyChanged(() => Name);
            }
        }
    }

    /// <summary>
    /// A folder with its sub-folders and files.
    /// </summary>
    public class iFolder : iFileElement
    {
        protected iFileElementList _children;
        protected bool _isExpanded;

        public iFileElementList Children
        {
            get { return _children; }
            set
            {
                if (value == _children) return;
                _children = value;
                NotifyPropertyChanged(() => Children);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                NotifyPropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// Reads the folder with its sub-folders and files; what cannot be read is reported to the
        /// status, and a folder that cannot be read at all gives null.
        /// </summary>
        public static Task<iFolder> ScanRootFolder(string path, ObjectStatus status)
        {
            return Task.Run(() => ScanFolder(new DirectoryInfo(path), status));
        }

        private static iFolder ScanFolder(DirectoryInfo directory, ObjectStatus status)
        {
            var folder = new iFolder() { Name = directory.Name };
            folder.Children = new iFileElementList(folder);
            try
            {
                foreach (var subDirectory in directory.GetDirectories().OrderBy(d => d.Name))
                {
                    var subFolder = ScanFolder(subDirectory, status);
                    if (subFolder != null) folder.Children.Add(subFolder);
                }
                foreach (var file in directory.GetFiles().OrderBy(f => f.Name))
                    folder.Children.Add(new iFileElement() { Name = file.Name });
            }
            catch (Exception ex)
            {
                if (status != null) status.AddError("Could not read folder '" + directory.FullName + "': " + ex.Message);
                return null;
            }
            return folder;
        }
    }

    /// <summary>
    /// The files and sub-folders of one folder.
    /// </summary>
    public class iFileElementList : XObjectListNotifier<iFileElement>
    {
        protected iFolder _parentFolder;

        public iFileElementList(iFolder parentFolder)
        {
            _parentFolder = parentFolder;
        }
    }

    /// <summary>
    /// Design-time folder with fixed sample content, so the designer needs no loaded project.
    /// </summary>
    public class iFolderDesignTime : iFolder
    {
        public iFolderDesignTime()
        {
            var folder = new iFolder() { Name = "project folder", IsExpanded = true };
            folder.Children = new iFileElementList(folder);
            folder.Children.Add(new iFileElement() { Name = "sample.csproj" });

            Children = new iFileElementList(this);
            Children.Add(folder);
        }
    }
}
