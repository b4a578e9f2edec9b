/*
 * Mirrors a project's evaluated MSBuild properties as iProjectProperty entries, ordered by name.
 * Assigning ParentProject clears and refills the list under _syncLock. A null project, or one
 * without MsBuildProject, leaves the list empty.
 */
using System.Linq;

using dorsato.root;

namespace iBuildNavigator
{
    /// <summary>
    /// The evaluated properties of a project, sorted by name, rebuilt whenever ParentProject is set.
    /// </summary>
    public class iProjectPropertyList : XObjectListNotifier<iProjectProperty>
    {
        protected iProject _parentProject;

        public iProjectPropertyList()
            : base()
        {
        }

        public iProject ParentProject
        {
            get { return _parentProject; }
            set
            {
                _parentProject = value;
                // Rebuilds on every assignment, even of the same project, and only then notifies.
                BuildPropertyList();
                NotifyPropertyChanged(() => this.ParentProject);
            }
        }

        internal void BuildPropertyList()
        {
            lock (_syncLock)
            {
                Clear();

                var p = _parentProject == null ? null : _parentProject.MsBuildProject;
                if (p == null) return;

                // Each property is parsed into its own bag as it is wrapped, so a rebuild costs
                // one parse per project property.
                foreach (var property in p.Properties.OrderBy(i => i.Name))
                    Add(new iProjectProperty(property));
            }
        }
    }
}
