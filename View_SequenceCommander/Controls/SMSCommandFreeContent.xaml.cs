/*
 * Code-behind for a free-content input control whose preview text handlers pass validation to the
 * SMSCommandListItem bound as DataContext; marking the event Handled stops the typed text from
 * being inserted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    /// <summary>
    /// Interaction logic for SMSCommandFreeContent.xaml
    /// </summary>
    public partial class SMSCommandFreeContent : UserControl
    {
        public SMSCommandFreeContent()
        {
            InitializeComponent();
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            SMSCommandListItem sMSCommandListItem = DataContext as SMSCommandListItem;
            e.Handled = sMSCommandListItem.ValidateFreeFields(sender, e);
        }

        private void OnPreviewInputLength(object sender, TextCompositionEventArgs e)
        {
            SMSCommandListItem sMSCommandListItem = DataContext as SMSCommandListItem;
            // Text typed into any sender other than the Length element is always blocked, and the
            // item is not consulted; for Length, the item's length check decides.
            e.Handled = !Length.Equals(sender) || sMSCommandListItem.ValidateLengthForFreeFields(sender, e);
        }
    }
}
