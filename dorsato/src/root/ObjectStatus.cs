/*
 * Lets objects tell listeners which of their properties changed, and tracks a task's state with a
 * list of status messages. XObjectNotifier raises PropertyChanged, taking the property name from a
 * lambda such as () => Status. ObjectStatus keeps a task status and an ObjectStatusMessageList.
 * Each Add method appends a StatusMessage, then announces the list and the filtered views and
 * flags that depend on it. Those views and flags are recomputed from the list on every read.
 * ObjectStatusMessageList takes a lock for Add and Clear and raises its own event after releasing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Linq.Expressions;

namespace dorsato.root
{
    [DataContractAttribute(Namespace = "")]
    public abstract class XObjectNotifier : System.ComponentModel.INotifyPropertyChanged
    {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns before inspecting the expression when nothing is subscribed. A lambda whose body
        /// is not a member access, such as () =&gt; 1, yields no name, and no event is raised.
        /// </summary>
        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            if (property == null || PropertyChanged == null)
                return;
            var propertyName = GetPropertyName(property);
            if (string.IsNullOrEmpty(propertyName))
                return;
            NotifyPropertyChanged(propertyName);
        }
        /// <summary>
        /// Unlike the expression overload, this passes a null name through. By the
        /// INotifyPropertyChanged convention, a null name means every property changed.
        /// </summary>
        protected void NotifyPropertyChanged(string property_name)
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property_name));
        }
        /// <summary>
        /// The body must be a MemberExpression. For () =&gt; IsRunning, TProperty is inferred as
        /// bool, so there is no conversion node and "IsRunning" is returned.
        /// </summary>
        public static string GetPropertyName<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            if (property == null)
                return null;

            var memberExpression = property.Body as System.Linq.Expressions.MemberExpression;
            if (memberExpression == null || memberExpression.Member == null)
                return null;

            return memberExpression.Member.Name;
        }

    }
    /// <summary>
    /// The status and the messages are independent: AddError does not change Status, and setting
    /// Status adds no message.
    /// </summary>
    public class ObjectStatus : XObjectNotifier
    {
        protected ObjectTaskStatus _taskStatus;
        protected ObjectStatusMessageList _messageList = new ObjectStatusMessageList();

        public ObjectStatus()
        {
        }
        public ObjectStatus(ObjectTaskStatus taskStatus)
        {
            _taskStatus = taskStatus;
        }

        public ObjectTaskStatus Status
        {
            get { return _taskStatus; }
            set
            {
                if (value == _taskStatus)
                    return;
                _taskStatus = value;
                // FinalStatus and IsRunning are derived from the status, so they are announced
                // along with it.
                NotifyPropertyChanged(() => Status);
                NotifyPropertyChanged(() => FinalStatus);
                NotifyPropertyChanged(() => IsRunning);
            }
        }
        /// <summary>
        /// Several states map to ok, so ok does not mean finished. For example, running gives ok
        /// and partialError gives warning. Any value not listed, unknown included, gives unknown.
        /// </summary>
        public StatusFinal FinalStatus
        {
            get
            {
                switch (_taskStatus)
                {
                    case ObjectTaskStatus.inError: return StatusFinal.inError;
                    case ObjectTaskStatus.initialized:
                    case ObjectTaskStatus.running:
                    case ObjectTaskStatus.started:
                    case ObjectTaskStatus.success: return StatusFinal.ok;
                    case ObjectTaskStatus.partialError: return StatusFinal.warning;
                }
                return StatusFinal.unknown;
            }
        }
        public bool IsRunning
        {
            get { return _taskStatus == ObjectTaskStatus.running; }
        }

        private void RaiseAllPropertiesChanged()
        {
            NotifyPropertyChanged(null);
        }
        //------- status methods
        public void Reset()
        {
            // Writes the field directly rather than through Status, so the single all-properties
            // notification below covers Status, FinalStatus, IsRunning and the message views
            // together.
            _taskStatus = ObjectTaskStatus.unknown;
            // Because the static type is ObjectStatusMessageList, this calls the hiding Clear, so
            // the lock and CollectionChangedInternal apply.
            _messageList.Clear();
            RaiseAllPropertiesChanged();
        }
        private void AddMessage(string message, StatusFinal status)
        {
            _messageList.Add(new StatusMessage(message, status));
            // The MessageList reference never changes. This notification only prompts bindings to
            // read it again.
            NotifyPropertyChanged(() => MessageList);
        }
        public void AddError(string message)
        {
            AddMessage(message, StatusFinal.inError);
            // ErrorMessages and HasErrors are recomputed from the list on each read, so they are
            // announced here for listeners to fetch again.
            NotifyPropertyChanged(() => ErrorMessages);
            NotifyPropertyChanged(() => HasErrors);

        }
        public void AddWarning(string message)
        {
            AddMessage(message, StatusFinal.warning);
            NotifyPropertyChanged(() => WarningMessages);
            NotifyPropertyChanged(() => HasWarnings);
        }
        public void AddSuccess(string message)
        {
            AddMessage(message, StatusFinal.ok);
            NotifyPropertyChanged(() => OkMessages);
            NotifyPropertyChanged(() => HasSuccess);
        }

        public ObjectStatusMessageList MessageList { get { return _messageList; } }
        /// <summary>
        /// Each read builds a new list with ToList. Changing the returned list does not touch
        /// _messageList.
        /// </summary>
        public System.Collections.Generic.IList<StatusMessage> ErrorMessages { get { return _messageList.GetMessagesInStatus(StatusFinal.inError); } }
        public System.Collections.Generic.IList<StatusMessage> WarningMessages { get { return _messageList.GetMessagesInStatus(StatusFinal.warning); } }
        public System.Collections.Generic.IList<StatusMessage> OkMessages { get { return _messageList.GetMessagesInStatus(StatusFinal.ok); } }
        public System.Collections.Generic.IList<StatusMessage> UnknownMessages { get { return _messageList.GetMessagesInStatus(StatusFinal.unknown); } }
        //-----
        private bool HasMessageStatus(StatusFinal status)
        {
            // Scans the whole list on each call. Returns false when the list is empty.
            return _messageList.Any(i => i.Status == status);
        }
        public bool HasErrors { get { return HasMessageStatus(StatusFinal.inError); } }
        public bool HasWarnings { get { return HasMessageStatus(StatusFinal.warning); } }
        public bool HasSuccess { get { return HasMessageStatus(StatusFinal.ok); } }
        public bool HasUnknown { get { return HasMessageStatus(StatusFinal.unknown); } }
   }

    /// <summary>
    /// Add and Clear hide the base members rather than override them. Calls made through a
    /// Collection or IList reference therefore skip the null check, the lock and
    /// CollectionChangedInternal.
    /// </summary>
    public class ObjectStatusMessageList : System.Collections.ObjectModel.ObservableCollection<StatusMessage>
    {
        /// <summary>
        /// Private, and exposed only through SyncLock.
        /// </summary>
        object _lockObject = new object();
        /// <summary>
        /// Raised after Add and Clear with the messages added or cleared.
        /// </summary>
        public event EventHandler<List<StatusMessage>> CollectionChangedInternal;
        public ObjectStatusMessageList()
        {
        }
        /// <summary>
        /// The lock that Add and Clear take, for a view that reads the list from another thread.
        /// </summary>
        public object SyncLock { get { return _lockObject; } }
        public IList<StatusMessage> GetMessagesInStatus(StatusFinal status)
        {
            // Returns a new list in insertion order. It is empty when no message has the given
            // status.
            return this.Where(m => m.Status == status).ToList();
        }
        public void Add(StatusMessage msg)
        {
            // A null message is dropped without raising any event.
            if (msg == null)
                return;
            lock (_lockObject)
            {//to be thread safe
                base.Add(msg);
            }
            // Raised after the lock is released, so handlers run outside it. Each handler gets a
            // one-element list.
            CollectionChangedInternal?.Invoke(this, new List<StatusMessage> { msg });
        }
        public new void Clear()
        {
            List<StatusMessage> cleared;
            lock (_lockObject)
            {//to be thread safe
                // The snapshot is taken under the same lock as the clear, so the event reports
                // exactly the removed messages. On an empty list, handlers get an empty list.
                cleared = this.ToList();
                base.Clear();
            }
            CollectionChangedInternal?.Invoke(this, cleared);
        }
}

    /// <summary>
    /// Pairs a text with a StatusFinal. The status defaults to unknown, so a message built with the
    /// parameterless constructor shows up in UnknownMessages and HasUnknown.
    /// </summary>
    public class StatusMessage : XObjectNotifier
    {
        protected string _message;
        protected StatusFinal _messageStatus = StatusFinal.unknown;
        public StatusMessage()
        {
        }
        public StatusMessage(string message, StatusFinal status)
        {
            _message = message;
            _messageStatus = status;
        }

        public string Message
        {
            get { return _message; }
            set
            {
                // Strings compare by value here, so assigning equal text raises no event.
                if (value == _message)
                    return;
                _message = value;
                NotifyPropertyChanged(()=> Message);
            }
        }
        public StatusFinal Status
        {
            get { return _messageStatus; }
            set
            {
                if (value == _messageStatus)
                    return;
                _messageStatus = value;
                NotifyPropertyChanged(() => Status);
            }
        }

    }
}
