/*
 * Supplies design-time data. The view model subclass swaps in a status object that is preloaded
 * with two errors, one warning and one success message, and whose task status field is set to
 * running.
 */
using dorsato.root;

namespace iBuildNavigator
{
    public class ObjectStatusViewModelDesignTime : ObjectStatusVM
    {
        public ObjectStatusViewModelDesignTime()
            :base()
        {
            InitTestObject();
        }
        private void InitTestObject()
        {
            // Assigned after the base constructor has run, so no message list handler is attached
            // and no notification is raised.
            _objStatus = new iObjectStatusDesignTime();
        }


    }
    public class iObjectStatusDesignTime : ObjectStatus
    {
        public iObjectStatusDesignTime()
            : base()
        {
            InitTestObject();
        }


        private void InitTestObject()
        {
            AddError( "sample error message 1");
            AddError( "sample error message 2");

            AddWarning("sample warning message");

            AddSuccess("sample success message");

            // set status=1 as busy

            _taskStatus = ObjectTaskStatus.running;

        }

    }


}
