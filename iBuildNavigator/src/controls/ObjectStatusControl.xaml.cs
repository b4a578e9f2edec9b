/*
 * Unchecks the toggle_obj_status toggle when focus moves to a Control outside this control, and
 * reports whether it did.
 */
namespace iBuildNavigator.controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ObjectStatusControl : UserControl
    {
        public ObjectStatusControl()
        {
            InitializeComponent();
        }

        internal bool CollapseMessages(object newFocusedItem)
        {
            try
            {
                Control c = newFocusedItem as Control;

                // Null, non-Control items and controls inside this one leave the toggle as it is
                // and return false.
                if(c != null && !IsAncestorOf(c))
                {
                    toggle_obj_status.IsChecked = false;
                    return true;
                }
            }
            catch(Exception)
            { }

            return false;
        }
    }
}
