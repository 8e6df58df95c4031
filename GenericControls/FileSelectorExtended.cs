/*
 * Adds a browse button and bindable dependency properties to FileSelector. FileName and the text
 * box are kept in step both ways. Typing is copied into FileName when the box loses focus. Setting
 * FileName, from a binding or the dialog, writes it back into the box through its change callback.
 * The search button opens either a folder browser or an open-file dialog, chosen by
 * IsFolderDialog, seeded with the current FileName.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace SmartFrame.WPF.Controls
{
	public class FileSelectorExtended : FileSelector
	{
		/// <summary>
		/// Backed by FileNameProperty; every change is pushed into Input.Text by
		/// OnFileNamePropertyChanged.
		/// </summary>
		public string FileName
		{
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
		}

		public string Filter
		{
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
		}

		public string PrefixString
		{
            get { return (string)GetValue(PrefixStringProperty); }
            set { SetValue(PrefixStringProperty, value); }
        }

        public bool ShowPrefix
        {
            get { return (bool)GetValue(ShowPrefixProperty); }
            set { SetValue(ShowPrefixProperty, value); }
        }

        public bool IsFolderDialog
        {
            get { return (bool)GetValue(IsFolderDialogProperty); }
            set { SetValue(IsFolderDialogProperty, value); }
        }

        public FileSelectorExtended()
        {
			searchButton.Click += OnSearchClicked;
			// Typed text reaches FileName only on focus loss, so a binding sees it then and not
			// per keystroke.
			Input.LostFocus += OnInputLostFocus;
		}

		private void OnInputLostFocus(object sender, RoutedEventArgs e)
		{
            FileName = Input.Text;
		}

        private void OnSearchClicked(object sender, RoutedEventArgs e)
        {
            // The folder path is seeded only when FileName is non-empty, and it changes only when
            // the user confirms with OK.
            if (IsFolderDialog)
            {
                using (System.Windows.Forms.FolderBrowserDialog browseFile = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        browseFile.SelectedPath = FileName;
                    }

                    if (browseFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileName = browseFile.SelectedPath;
                    }
                }
            }  
            else
            {
                // ShowDialog returns a nullable bool, so only an explicit true updates FileName;
                // cancel leaves it untouched.
                OpenFileDialog browseFile = new OpenFileDialog();
                if (!string.IsNullOrEmpty(FileName))
                {
                    browseFile.FileName = FileName;
                }

                // Filter is passed on as is; its default is an empty string.
                browseFile.Filter = Filter;
                if (browseFile.ShowDialog() == true)
                {
                    FileName = browseFile.FileName;
                }
            }
        }

        // Dependency Properties Area
        public static readonly DependencyProperty ShowPrefixProperty =
            DependencyProperty.Register("ShowPrefix", typeof(bool), typeof(FileSelectorExtended), new PropertyMetadata(true, new PropertyChangedCallback(OnShowPrefixPropertyChanged)));

        /// <summary>
        /// The default is string.Empty, so the box starts empty until a value is set.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string), typeof(FileSelectorExtended), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnFileNamePropertyChanged)));

        /// <summary>
        /// The callback runs only on a value change, so the default "File" is not written into
        /// Prefix by itself.
        /// </summary>
        public static readonly DependencyProperty PrefixStringProperty =
            DependencyProperty.Register("PrefixString", typeof(string), typeof(FileSelectorExtended), new PropertyMetadata("File", new PropertyChangedCallback(OnPrefixStringPropertyChanged)));

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string), typeof(FileSelectorExtended), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsFolderDialogProperty =
            DependencyProperty.Register("IsFolderDialog", typeof(bool), typeof(FileSelectorExtended), new PropertyMetadata(false));

        /// <summary>
        /// Guards the cast with a null check before writing the new value into the text box.
        /// </summary>
        private static void OnFileNamePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FileSelectorExtended fileSel = source as FileSelectorExtended;
            string newValue = (string)args.NewValue;
            if (fileSel != null)
            {
                fileSel.Input.Text = newValue;
            }     
        }

        private static void OnPrefixStringPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FileSelectorExtended fileSel = source as FileSelectorExtended;
            // Appends a colon to the label, so a PrefixString of "Files" shows as "Files:".
            fileSel.Prefix.Content = fileSel.PrefixString + ":";
        }

        private static void OnShowPrefixPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FileSelectorExtended fileSel = source as FileSelectorExtended;
            // Collapsed frees the label's layout space, unlike the Hidden used by Init in
            // FileSelector.
            fileSel.Prefix.Visibility = fileSel.ShowPrefix ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
