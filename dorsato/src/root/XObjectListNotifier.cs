using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace dorsato.root
{
    /// <summary>
    /// Observable list that announces its own property changes with the same lambda form as
    /// XObjectNotifier; _syncLock guards the lists that are rebuilt in place.
    /// </summary>
    public class XObjectListNotifier<T> : ObservableCollection<T>
    {
        protected object _syncLock = new object();
        /// <summary>
        /// The lock of the rebuilds, for a reader on another thread.
        /// </summary>
        public object SyncLock { get { return _syncLock; } }

        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            var propertyName = XObjectInfo.GetPropertyName(property);
            if (string.IsNullOrEmpty(propertyName))
                return;
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;
            foreach (T item in items)
                Add(item);
        }
    }
}
