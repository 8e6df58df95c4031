/*
 * Main window that loads, shows, saves and closes files through a single view model. Loaded files
 * are filtered against the keys already open, with the user asked whether to reload each
 * duplicate. The result is then merged by vm.Update, and the tab control FileTC shows the entries
 * of NORVOLINFileViews as key/value pairs. Every save goes through HandleNORVOLINData and is
 * followed by UpdateKeys, which re-keys the dictionary by each file's current Key. Closing a tab
 * or the window asks about files whose Changed flag is set.
 */
using CANSpecReader.NORVOLINHandling;
using CANSpecReader.ViewModel;
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CANSpecReader.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// UpdateViewModel sets DataContext to this vm, so the handlers below treat a null
        /// DataContext as no file loaded.
        /// </summary>
        private NORVOLINViewModel vm = new NORVOLINViewModel();
        public MainWindow()
        {
            InitializeComponent();
        }
        private void UpdateViewModel(Dictionary<string, NORVOLINFile> files)
        {
            if (files == null)
                return;

            // vm stays the same instance, and assigning an unchanged DataContext raises no change,
            // so it is cleared first to make the bindings re-read vm after Update.
            this.DataContext = null;

            vm.Update(files);
            this.DataContext = vm;

            // Selects the first tab when none is selected, for example after the first load.
            if (this.FileTC.Items.Count > 0 && this.FileTC.SelectedItem == null)
                FileTC.SelectedIndex = 0;
        }
        private void UpdateKeys()
        {
            // A file's Key can differ from its dictionary key after saving, for example under a
            // new name. An entry kept under "a" whose Key is now "b" ends up under "b". If two
            // files share a Key, the later one overwrites the earlier.
            Dictionary<string, FileViewModel> tempDic = new Dictionary<string, FileViewModel>();
            foreach(var kvp in vm.NORVOLINFileViews)
            {
                tempDic[kvp.Value.NORVOLINFile.Key] = kvp.Value;
            }
            vm.NORVOLINFileViews = tempDic;
        }
        private void LoadFileClick(object sender, RoutedEventArgs e)
        {
            HandleNORVOLINData hcd = new HandleNORVOLINData();
            Dictionary<string, NORVOLINFile> temp = hcd.OpenNORVOLINFiles();
            // A null or empty result leaves the window unchanged.
            if (temp == null || !temp.Any())
                return;

            Dictionary<string, NORVOLINFile> norvolinFiles = FilterNORVOLINFiles(temp);

            UpdateViewModel(norvolinFiles);
        }
        private Dictionary<string, NORVOLINFile> FilterNORVOLINFiles(Dictionary<string, NORVOLINFile> norvolinFiles)
        {
            Dictionary<string, NORVOLINFile> tempDic = new Dictionary<string, NORVOLINFile>();
            foreach(var kvp in norvolinFiles)
            {
                // Files whose key is not open yet always pass. An open key passes only if the user
                // answers Yes. Answering No drops the new copy and keeps the open one with its
                // edits.
                if (!vm.NORVOLINFileViews.ContainsKey(kvp.Key))
                    tempDic.Add(kvp.Key, kvp.Value);
                else if (MessageBox.Show(string.Format(Properties.Resources.msg_ReloadFileTxt, kvp.Key), Properties.Resources.msg_ReloadFileHeader, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    tempDic.Add(kvp.Key, kvp.Value);
            }
            return tempDic;
        }
        private void SaveFileClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            HandleNORVOLINData hcd = new HandleNORVOLINData();

            // With no selection the fallback is a default pair whose Value is null, which the next
            // check catches. Otherwise the selected item must be a KeyValuePair<string,
            // FileViewModel>.
            KeyValuePair<string, FileViewModel> kvp = (KeyValuePair<string, FileViewModel>)(FileTC?.SelectedItem ?? new KeyValuePair<string, FileViewModel>());

            if (kvp.Value == null)
                return;

            // Only the selected tab's file is saved. The boolean result is not used here.
            hcd.SaveNORVOLINFile(new List<FileViewModel>() { kvp.Value });

            UpdateKeys();
        }
        private void SaveAllFilesClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            HandleNORVOLINData hcd = new HandleNORVOLINData();

            // Every open file is passed in a single call.
            hcd.SaveNORVOLINFile(vm.NORVOLINFileViews.Values.ToList());

            UpdateKeys();
        }
        private void SaveFileAsClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            HandleNORVOLINData hcd = new HandleNORVOLINData();

            KeyValuePair<string, FileViewModel> kvp = (KeyValuePair<string, FileViewModel>)(FileTC?.SelectedItem ?? new KeyValuePair<string, FileViewModel>());

            if (kvp.Value == null)
                return;

            // Save As can give the file a new Key, which UpdateKeys picks up below.
            hcd.SaveAsNORVOLINFile(new List<FileViewModel>() { kvp.Value });

            UpdateKeys();
        }
        private void SaveAllFilesAsClick(object sender, RoutedEventArgs e)
        {
            if(this.DataContext == null)
                return;

            HandleNORVOLINData hcd = new HandleNORVOLINData();

            hcd.SaveAsNORVOLINFile(vm.NORVOLINFileViews.Values.ToList());

            UpdateKeys();
        }
        private void FileTC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            // Uses the same default-pair fallback as SaveFileClick, so an empty selection stops at
            // the next check.
            KeyValuePair<string, FileViewModel> x = (KeyValuePair<string, FileViewModel>)((sender as TabControl)?.SelectedItem ?? new KeyValuePair<string, FileViewModel>());

            if (vm == null || x.Value == null)
                return;

            // The selection decides which file the toolbar and menu buttons act on.
            vm.SelectedNORVOLINFileView = x.Value;

            SetBtnDataContexts();

            // Channels is assigned after the view is selected; it groups the Sensors that fill the
            // sensor ComboBox for the tab now shown.
            x.Value.Channels = x.Value.NORVOLINFile.Value.Channels;
        }
        private void SetBtnDataContexts()
        {
            // These buttons get their own DataContext, so their bindings resolve against the
            // selected file's view model rather than vm.
            undoBtn.DataContext = redoBtn.DataContext = saveBtn.DataContext = menuSaveBtn.DataContext = menuSaveUnderBtn1.DataContext = menuSaveUnderBtn2.DataContext = vm.SelectedNORVOLINFileView;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.DataContext == null)
                return;

            // GetUnsavedFiles collects the keys of files whose Changed flag is set. With none, the
            // window closes without asking.
            List<string> files = GetUnsavedFiles();

            if(files.Any())
            {
                switch (ExitMessageHandler(files))
                {
                    // Setting Cancel keeps the window open.
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.Yes:
                        // Choosing Yes saves everything and lets the close go ahead only if the
                        // save succeeds (true means a file was left unsaved). Choosing No closes
                        // without saving.
                        HandleNORVOLINData hcd = new HandleNORVOLINData();
                        if (hcd.SaveNORVOLINFile(vm.NORVOLINFileViews.Values.ToList()))
                            e.Cancel = true;
                        // The keys are refreshed even when the save failed and the close was
                        // stopped.
                        UpdateKeys();
                        break;
                }
            }
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            // The button's DataContext must be the key/value pair of its tab, so the file that
            // closes comes from the button and not from the current selection.
            KeyValuePair<string, FileViewModel> kvp = (KeyValuePair<string, FileViewModel>)((Button)sender).DataContext;

            // The user is asked only if this file has unsaved changes. No falls through and
            // removes the tab, dropping its edits.
            if (GetUnsavedFiles().Contains(kvp.Key))
                switch (ExitMessageHandler(new List<string>() {kvp.Key}))
                {
                    case MessageBoxResult.Cancel:
                        return;
                    case MessageBoxResult.Yes:
                        HandleNORVOLINData hcd = new HandleNORVOLINData();
                        // True means a file was left unsaved; then the tab stays open and keeps its edits.
                        if (hcd.SaveNORVOLINFile(new List<FileViewModel>() {kvp.Value}))
                            return;
                        break;
                }

            // This uses the same clear-and-reassign step as UpdateViewModel, so FileTC re-reads
            // the dictionary without the removed entry. Then the first tab is selected if the
            // removed one was selected.
            this.DataContext = null;
            vm.NORVOLINFileViews.Remove(kvp.Key);
            this.DataContext = vm;
            if (this.FileTC.Items.Count > 0 && this.FileTC.SelectedItem == null)
                FileTC.SelectedIndex = 0;
        }

        private static MessageBoxResult ExitMessageHandler(List<string> files)
        {
            // The keys are joined with ", " into the message, for example "a, b". The result is
            // Yes, No or Cancel.
            return MessageBox.Show(string.Format(Properties.Resources.msg_ExitUnsavedFile, string.Join(", ",files)), Properties.Resources.msg_FileNotSaved, MessageBoxButton.YesNoCancel);
        }

        private List<string> GetUnsavedFiles()
        {
            List<string> files = new List<string>();
            // Keys are listed in the dictionary's enumeration order.
            foreach (FileViewModel file in vm.NORVOLINFileViews.Values)
            {
                if (file.Changed)
                    files.Add(file.NORVOLINFile.Key);
            }
            return files;
        }
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Undo applies only to the selected tab's file. With no tab selected it does nothing.
            if (FileTC.SelectedItem == null)
                return;

            KeyValuePair<string, FileViewModel> kvp = (KeyValuePair<string, FileViewModel>)FileTC.SelectedItem;

            kvp.Value.Undo();
        }
        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            // Redo follows the same rule as Undo, acting only on the selected tab.
            if (FileTC.SelectedItem == null)
                return;

            KeyValuePair<string, FileViewModel> kvp = (KeyValuePair<string, FileViewModel>)FileTC.SelectedItem;

            kvp.Value.Redo();
        }
    }
}
