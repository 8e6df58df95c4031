/*
 * Window for composing and sending an email. The caller sets Subject, To, Message and related
 * properties before the window loads, and OnLoaded copies them into the fields. Send builds a body
 * with a "From:" header and hands it to the IMailHelper, falling back to MAPI if none was given.
 * Success or failure comes back through SendCompleted, which either closes the window with
 * DialogResult true or shows the error. Closing detaches the helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using SmartFrame.WPF.Controls.Properties;
using SmartFrame.Basic;

namespace SmartFrame.WPF.Controls
{
	/// <summary>
	/// Interaction logic for eMailDialog.xaml
	/// </summary>
	public partial class eMailDialog : Window
	{
		IMailHelper mail;
		/// <summary>
		/// Moving the SendCompleted subscription from the old helper to the new one means only the
		/// current helper can close this dialog or write its notifications.
		/// </summary>
		public IMailHelper Mail
		{
			get { return mail; }
			set
			{
				// first
				if (mail != null)
				{
					mail.SendCompleted -= OnSendCompleted;
				}
				// then
				mail = value;
				if (mail != null)
				{
					mail.SendCompleted += OnSendCompleted;
				}
			}
		}

        private Object owner { get; set; }

        public string Subject { get; set; }

        public string FromName { get; set; }

        /// <summary>
        /// The from field. Optional.
        /// </summary>
        public string From { get; set; }

        public string To { get; set; }

        public string Message { get; set; }

        public string InfoText { get; set; }

		public List<string> Attachments { get; set; }

        /// <summary>
        /// The brackets and address box start hidden.
        /// </summary>
        public eMailDialog()
		{
			this.InitializeComponent();

			enterBracket.Content = "<";
			enterBracket.Visibility = Visibility.Hidden;

			closeBracket.Content = ">";
			closeBracket.Visibility = Visibility.Hidden;

			tbEmailAddress.Visibility = Visibility.Hidden;
		}

		private void OnbtnSendClicked(object sender, RoutedEventArgs e)
		{
			// prevent receiving double clicks or pressing send multiple times
			btnSend.IsEnabled = false;

			pbSendProgress.IsIndeterminate = true;
			// To is added as recipient only for a MAPI helper created here; a supplied helper
			// keeps its own recipients.
			if (Mail == null)
			{
				Mail = new MAPI();
                Mail.AddRecipientTo(To);
			}

			string msgBody = "From: " + tbFromName.Text +
							 (!string.IsNullOrEmpty(From) ? "<" + From + ">" : "")
							 + "\n\n" + tbMessage.Text;

			try
			{
				// Exceptions from Send are shown here; other outcomes are reported through
				// OnSendCompleted.
				Mail.Send(Subject, msgBody, Attachments);
			}
			catch (Exception ex)
			{
				tbNotifications.Text = Properties.Resources.str_eMailDialog_SendFailed + ": " + ex.Message;
			}

			// Runs after Send returns or throws, so the button is enabled again even if
			// SendCompleted has not fired.
			pbSendProgress.IsIndeterminate = false;

			// allow to send this mail later time as well
			btnSend.IsEnabled = true;
		}

		#region Implement of Events.

		/// <summary>
		/// A clean completion sets DialogResult true and closes the window; a cancel or error shows
		/// its message and leaves the window open.
		/// </summary>
		private void OnSendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			// allow to send this mail later time as well
			btnSend.IsEnabled = true;

			string err = string.Empty;

			if (e.Cancelled)
			{
				err = Properties.Resources.str_eMailDialog_SendCancelled;
			}
			else if (e.Error != null)
			{
				err = Properties.Resources.str_eMailDialog_SendFailed + ": " + e.Error.Message;
			}
			else
			{
				// nomore window
				DialogResult = true;
				this.Close();
			}

			tbNotifications.Text = err;

			pbSendProgress.IsIndeterminate = false;
		}

		#endregion
		private void OnbtnCancelClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Title reads as title text, then "<" plus the To prefix, a colon and the recipient
            // ">", then the subject.
            Title = Properties.Resources.str_eMailDialog_Title + "<" + Properties.Resources.str_eMailDialog_ToPrefix + ":" + To + "> " + Subject;
            tbRecipient.Text = To;
            tbNotifications.Text = InfoText;
            if (!string.IsNullOrEmpty(Message))
            {
                tbMessage.Text = Message;
            }
            if (!string.IsNullOrEmpty(Subject))
            {
                tbSubject.Text = Subject;
            }
            if(!string.IsNullOrEmpty(FromName))
            {
                tbFromName.Text = FromName;
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Going through the Mail setter unsubscribes OnSendCompleted from the helper.
            Mail = null;
        }
    }
}
