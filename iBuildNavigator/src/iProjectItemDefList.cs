/*
 * Mirrors a project's MSBuild item definitions as iProjectItemDef entries. Assigning ParentProject
 * clears the list and refills it under _syncLock from the project's MsBuildProject, then announces
 * the change.
 */
using dorsato.root;

namespace iBuildNavigator
{
    /// <summary>
    /// The item definitions of a project, one per entry, rebuilt whenever ParentProject is set.
    /// </summary>
    public class iProjectItemDefList : XObjectListNotifier<iProjectItemDef>
    {
        protected iProject _parentProject;

        public iProject ParentProject
        {
            get { return _parentProject; }
            set
            {
                // There is no equality check, so assigning the same project again still rebuilds.
                // The notification comes after the rebuild, so listeners find the list already
                // filled.
                _parentProject = value;
                BuildItemDefList();
                NotifyPropertyChanged(() => this.ParentProject);
            }
        }

        internal void BuildItemDefList()
        {
            lock (_syncLock)
            {
                Clear();

                var p = _parentProject == null ? null : _parentProject.MsBuildProject;
                // With no project, or a project whose MsBuildProject is null, the list stays empty
                // after the Clear above.
                if (p == null) return;

                foreach (var definition in p.ItemDefinitions)
                    Add(new iProjectItemDef(definition.Key, definition.Value));
            }
        }
    }
}
