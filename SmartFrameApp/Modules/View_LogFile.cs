/*
 * Shows log entries in a list box on its own form. The constructor subscribes to LogManager's
 * NewLogEntry. Each entry at or above CurrentLevel, or forced, becomes a text line that is added
 * on the form's thread, and the list is capped at MaxEntries. A user close only hides the form, so
 * the subscription keeps running until Dispose removes it and disposes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;
using SmartFrame.App.View;

namespace SmartFrame.App.Modules
{
    /// <summary>
    /// The log view of the program itself, used when the log analyzer module is not installed:
    /// a list of the log entries of CurrentLevel and above, newest last.
    /// </summary>
    public class View_LogFile : ILogView
    {
        /// <summary>
        /// Once the list passes this count, the oldest line is removed for each new one.
        /// </summary>
        private const int MaxEntries = 1000;

        private readonly SmartFrameForm form = new SmartFrameForm();
        private readonly ListBox list = new ListBox();

        public View_LogFile()
        {
            form.Text = Resources.title_LogFileMonitor;
            form.Icon = StaticResources.SF_Transparent_Icon;
            form.Size = new Size(500, 200);
            list.Dock = DockStyle.Fill;
            list.HorizontalScrollbar = true;
            form.Controls.Add(list);
            form.FormClosing += Form_FormClosing;
            // The subscription lasts until Dispose, so entries keep arriving while the form is
            // hidden and show up when it is reopened.
            LogManager.Instance.NewLogEntry += LogManager_NewLogEntry;
        }

        public bool IsVisible => form.Visible;

        public object Settings { get; set; }

        public SmartFrameForm Form => form;

        public SwitchLevel CurrentLevel { get; set; } = SwitchLevel.Info;

        public void Show()
        {
            form.Show();
        }

        public void Hide()
        {
            form.Hide();
        }

        public void Select()
        {
            form.Activate();
        }

        public void UpdateView()
        {
            list.Refresh();
        }

        public void UpdateSettings()
        {
        }

        private void LogManager_NewLogEntry(object sender, ILogEntry entry)
        {
            // With the default Info level, an entry whose level orders below Info is dropped
            // unless ForceOutput is set.
            if (entry.Level < CurrentLevel && !entry.ForceOutput)
            {
                return;
            }
            // Time of day with milliseconds, then the level name and the message, e.g.
            // "HH:mm:ss.fff Info: message".
            string line = entry.Timestamp.ToString("HH:mm:ss.fff") + " " + entry.Level + ": " + entry.Message;
            if (form.InvokeRequired)
            {
                // BeginInvoke queues the line without blocking the logging thread; the line is
                // lost when the form has no handle yet or is disposed.
                if (form.IsHandleCreated && !form.IsDisposed)
                {
                    form.BeginInvoke(new Action<string>(AddLine), line);
                }
                return;
            }
            AddLine(line);
        }

        private void AddLine(string line)
        {
            // A line queued by BeginInvoke can run after Dispose; it is skipped then.
            if (list.IsDisposed)
            {
                return;
            }
            list.Items.Add(line);
            // Adding the 1001st line removes the first, which brings the count back to 1000.
            if (list.Items.Count > MaxEntries)
            {
                list.Items.RemoveAt(0);
            }
            // Scrolls so the newest line, always last, is in view.
            list.TopIndex = list.Items.Count - 1;
        }

        /// <summary>
        /// Closing by the user only hides the view.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and list alive so later entries still go in; other
                // close reasons, such as application exit, close it.
                e.Cancel = true;
                form.Hide();
            }
        }

        public void Dispose()
        {
            // Unsubscribing first stops new lines from being queued to a form about to be
            // disposed.
            LogManager.Instance.NewLogEntry -= LogManager_NewLogEntry;
            form.FormClosing -= Form_FormClosing;
            form.Dispose();
        }
    }
}
