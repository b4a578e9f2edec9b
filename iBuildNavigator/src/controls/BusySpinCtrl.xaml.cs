using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace iBuildNavigator.controls
{
    public partial class BusySpinCtrl : UserControl
    {
        public BusySpinCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The spin animation runs only while the control is shown and stops when it, or a parent,
        /// is hidden.
        /// </summary>
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // FindResource throws when the key is missing; the catch keeps that out of the
            // visibility event.
            try
            {
                Storyboard spinStoryboard = FindResource("StoryboardSpin") as Storyboard;
                if (spinStoryboard == null) return;

                if (IsVisible)
                    spinStoryboard.Begin();
                else
                    spinStoryboard.Stop();

            }
            catch (Exception) { }
        }
    }

}
