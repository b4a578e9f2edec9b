/*
 * Presents an ObjectStatus to the UI. It filters the status messages by type through four include
 * flags, passes added messages and the busy state on to the status object, and raises property
 * notifications so bindings re-read. StatusMessages is rebuilt on each read unless all four flags
 * are on, so every change that can alter it ends with a StatusMessages notification. A handler on
 * the status object's message list re-announces StatusMessages when that list changes, and the
 * StatusObject setter moves this handler from the old object to the new one. The filter flags can
 * be saved and restored as a set.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using dorsato.root;


namespace iBuildNavigator
{
    public class ObjectStatusVM : XObjectNotifier
    {

        #region singleton

        /// <summary>
        /// Shared instance, created with a fresh ObjectStatus on the first read of
        /// ApplicationInstance and reused after that; GetApplicationInstance returns the same
        /// object.
        /// </summary>
        private static ObjectStatusVM _applicationInstance;
        public static ObjectStatusVM ApplicationInstance
        {
            get
            {
                if (_applicationInstance == null) _applicationInstance = new ObjectStatusVM(new ObjectStatus());

                return _applicationInstance;
            }
        }
        public static ObjectStatusVM GetApplicationInstance()
        {
            return ApplicationInstance;
        }
        #endregion

        #region ResetCommand
        private System.Windows.Input.ICommand _resetCommand;

        public System.Windows.Input.ICommand ResetCommand
        {
            get
            {
                if (_resetCommand == null)
                {
                    // Built on first read and cached. The action does nothing without a status
                    // object; otherwise it resets the object and notifies with a null argument
                    // rather than naming one property.
                    _resetCommand = new CommandExecuter(() => 
                    {
                        if (_objStatus == null) return;
                        _objStatus.Reset();
                        NotifyPropertyChanged(null);
                    });
                }
                return _resetCommand;
            }
        }
        #endregion


        /// <summary>
        /// Status object kept by the parameterless constructor; the other constructor and the
        /// StatusObject setter replace it.
        /// </summary>
        protected ObjectStatus _objStatus = new ObjectStatus();
        
        // included message types
        protected bool _includeErrors = true;
        protected bool _includeWarnings = true;
        protected bool _includeSuccess = true;
        protected bool _includeUnknown = true;

        // save included message list
        protected bool _saveIncludeErrors = true;
        /// <summary>
        /// Snapshot written by SaveMessageFilter and read back by RestoreMessageFilter. Because it
        /// starts at true, a Restore with no earlier Save turns all four types back on.
        /// </summary>
        protected bool _saveIncludeWarnings = true;
        protected bool _saveIncludeSuccess = true;
        protected bool _saveIncludeUnknown = true;

        public ObjectStatusVM()
        {
            
        }
        public ObjectStatusVM( ObjectStatus objStatus )
        {
            _objStatus = objStatus;
            // Attaches the list handler so later message list changes re-raise StatusMessages for
            // this view model.
            SubscribeUnsubscribeToMessageEvents(true);
        }

        private void SubscribeUnsubscribeToMessageEvents(bool subscribe)
        {
            // With a null object or null message list the call does nothing, so a later
            // unsubscribe for that object does nothing either.
            if (_objStatus == null || _objStatus.MessageList == null) return;

            if (subscribe) _objStatus.MessageList.CollectionChangedInternal += MessageList_CollectionChangedInternal;
            else _objStatus.MessageList.CollectionChangedInternal -= MessageList_CollectionChangedInternal;
        }

        public ObjectStatus StatusObject
        {
            get { return _objStatus; }
            set
            {
                if (value == _objStatus) return;
                // Unsubscribing before the swap means the old list stops raising StatusMessages
                // here, and the new list gets exactly one handler.
                SubscribeUnsubscribeToMessageEvents(false);
                _objStatus = value;
                SubscribeUnsubscribeToMessageEvents(true);
                NotifyPropertyChanged(() => this.StatusObject );
            }
        }

        /// <summary>
        /// Any change to the message list only re-announces StatusMessages, which bindings then
        /// read back through the filter.
        /// </summary>
        private void MessageList_CollectionChangedInternal(object sender, List<StatusMessage> list)
        {
            NotifyPropertyChanged(() => this.StatusMessages);
        }

        /// <summary>
        /// Gets whether all message types are included.
        /// </summary>
        private bool IncludeAll
        {
            get
            {
                if (_includeErrors && _includeSuccess && _includeUnknown && _includeWarnings)
                    return true;
   
                return false;
            }
        }

        /// <summary>
        /// Gets the filtered list of status messages.
        /// </summary>
        public IList<StatusMessage> StatusMessages
        {
            get
            {
                // Without a status object, bindings get null rather than an empty list.
                if (_objStatus == null) return null;

                var list = _objStatus.MessageList;

                // With every type included, the status object's own list instance is returned
                // unchanged, so bindings see that list and its order.
                if(IncludeAll)
                {
                    return list;
                }

                // Otherwise a new list is built on every read and grouped in a fixed order:
                // errors, warnings, success, unknown. Example: with errors and success on and the
                // others off, the result is every error followed by every ok message, whatever
                // their order in MessageList.
                var masterList = new ObjectStatusMessageList();
                if (_includeErrors)
                {
                    foreach (var item in _objStatus.ErrorMessages)
                        masterList.Add(item);
                }
                if (_includeWarnings)
                {
                    foreach (var item in _objStatus.WarningMessages)
                        masterList.Add(item);
                }
                if (_includeSuccess)
                {
                    foreach (var item in _objStatus.OkMessages)
                        masterList.Add(item);
                }
                if (_includeUnknown)
                {
                    foreach (var item in _objStatus.UnknownMessages)
                        masterList.Add(item);
                }

                return masterList;
            }
        }

        /// <summary>
        /// Changes the fields directly, then announces the four Include properties and the message
        /// list.
        /// </summary>
        internal void ExcludeAllMessages()
        {
            // With all four flags off, StatusMessages returns a new empty list.
            _includeErrors = _includeWarnings = _includeSuccess = _includeUnknown = false;
            RaiseMessageFilterChanged();
        }

        internal void SaveMessageFilter()
        {
            // Only takes a snapshot; nothing visible changes, so nothing is announced.
            _saveIncludeErrors = _includeErrors;
            _saveIncludeWarnings = _includeWarnings;
            _saveIncludeSuccess = _includeSuccess;
            _saveIncludeUnknown = _includeUnknown;
        }
        internal void RestoreMessageFilter()
        {
            _includeErrors = _saveIncludeErrors;
            _includeWarnings = _saveIncludeWarnings;
            _includeSuccess = _saveIncludeSuccess;
            _includeUnknown = _saveIncludeUnknown;

            // Restore notifies the four flags and StatusMessages, so a bound message list re-reads.
            RaiseMessageFilterChanged();
        }

        /// <summary>
        /// Used where the flag fields are written directly, bypassing the setters that would notify
        /// one by one.
        /// </summary>
        private void RaiseMessageFilterChanged()
        {
            NotifyPropertyChanged(() => this.IncludeWarnings);
            NotifyPropertyChanged(() => this.IncludeErrors);
            NotifyPropertyChanged(() => this.IncludeSuccess);
            NotifyPropertyChanged(() => this.IncludeUnknown);
            NotifyPropertyChanged(() => this.StatusMessages);
        }

        #region message inclusion control properties

        /// <summary>
        /// Each Include setter ignores an unchanged value; otherwise it notifies its own flag and
        /// then StatusMessages, so the filtered list is rebuilt on the next read.
        /// </summary>
        public bool IncludeErrors
        {
            get { return _includeErrors; }
            set
            {
                if (value == _includeErrors) return;
                _includeErrors = value;
                NotifyPropertyChanged(() => this.IncludeErrors);
                NotifyPropertyChanged(() => this.StatusMessages);
            }
        }
        public bool IncludeSuccess
        {
            get { return _includeSuccess; }
            set
            {
                if (value == _includeSuccess) return;
                _includeSuccess = value;
                NotifyPropertyChanged(() => this.IncludeSuccess);
                NotifyPropertyChanged(() => this.StatusMessages);
            }
        }
        public bool IncludeUnknown
        {
            get { return _includeUnknown; }
            set
            {
                if (value == _includeUnknown) return;
                _includeUnknown = value;
                NotifyPropertyChanged(() => this.IncludeUnknown);
                NotifyPropertyChanged(() => this.StatusMessages);
            }
        }
        public bool IncludeWarnings
        {
            get { return _includeWarnings; }
            set
            {
                if (value == _includeWarnings) return;
                _includeWarnings = value;
                NotifyPropertyChanged(() => this.IncludeWarnings);
                NotifyPropertyChanged(() => this.StatusMessages);
            }
        }
        
        #endregion


        /// <summary>
        /// Notifications raised after each Add call: the status object and the filtered message
        /// list.
        /// </summary>
        private void RaiseEvents()
        {
            NotifyPropertyChanged(() => this.StatusObject);
            NotifyPropertyChanged(() => this.StatusMessages);
        }
        
        #region status message methods

        /// <summary>
        /// Without a status object the message is dropped and no notification is raised.
        /// </summary>
        public void AddError(String msg)
        {
            if (_objStatus == null) return;

            _objStatus.AddError(msg);
            
            RaiseEvents();
        }
        public void AddWarning(String msg)
        {
            if (_objStatus == null) return;

            _objStatus.AddWarning(msg);
            
            RaiseEvents();
        }
        public void AddSuccess(String msg)
        {
            if (_objStatus == null) return;

            _objStatus.AddSuccess(msg);
            
            RaiseEvents();
        }


        public bool IsBusy
        {
            get
            {
                // Busy is true only for the running status; any other status, or no status object,
                // reads as not busy.
                return _objStatus == null  ? false : _objStatus.Status == ObjectTaskStatus.running;
            }
            set
            {
                if (_objStatus == null) return;

                // Compares against the current running state, so an assignment that changes
                // nothing raises nothing.
                var curVal = _objStatus.Status == ObjectTaskStatus.running;

                if (value == curVal) return;

                var status = _objStatus.Status;
                // When busy is cleared, running falls back to initialized while any other status is
                // kept; example: running with value false becomes initialized.
                status = status == ObjectTaskStatus.running ? ObjectTaskStatus.initialized : status;
                
                // With value true, any earlier status becomes running. With value false, the early
                // return above means the status was running, so it ends as initialized.
                _objStatus.Status = value ? ObjectTaskStatus.running : status;

                NotifyPropertyChanged(() => this.IsBusy );
                NotifyPropertyChanged(null);

                RaiseStatusChanged();
            }
        }

        #endregion

        /// <summary>
        /// Resets the status object, then announces the status object and the message list.
        /// </summary>
        public void Reset()
        {
            _objStatus.Reset();
            NotifyPropertyChanged(() => this.StatusObject);
            NotifyPropertyChanged(() => this.StatusMessages);
        }

        /// <summary>
        /// Lets code that changes the status object directly refresh the IsBusy, StatusObject and
        /// StatusMessages bindings.
        /// </summary>
        public void RaiseStatusChanged()
        {
            NotifyPropertyChanged(() => this.IsBusy);
            NotifyPropertyChanged(() => this.StatusObject);
            NotifyPropertyChanged(() => this.StatusMessages);
        }
    }
}
