/*
 * Event data naming the Type of an item about to be added.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.App.Controls.Selectors.DataItemCollectionControl
{
    public class AddingNewEventArgs : EventArgs
    {
        public AddingNewEventArgs()
        {

        }

        public Type TypeOfNewItem { get; set; }
    }
}
