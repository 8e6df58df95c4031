/*
 * Lets the user collect files into a list, attach a support-form PDF, pack the files into a zip or
 * hand them to the system mail client, and shows the outcome as an error text with a tooltip. The
 * view forwards its three button clicks to SaveSendCtrl, which makes itself the view's
 * DataContext. Assigning a new FileList deletes pending temp files, clears the message and
 * refreshes the derived text, count and size properties. The PDF and save handlers end by
 * scheduling ValidateFileList, which after a delay re-reads file sizes, reports missing files and
 * refreshes the same properties again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.TypeConverters;

using SmartFrame.App.Properties;
using SmartFrame.WPF.Controls;

using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using SmartFrame.WPF.Controls.Properties;
using Resources = SmartFrame.WPF.Controls.Properties.Resources;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Interaktionslogik für SaveSendController.xaml
    /// </summary>
    public partial class SaveSendController : System.Windows.Controls.UserControl
    {
        public SaveSendController()
        {
            InitializeComponent();

            fsSendFile.Prefix.Content = Properties.Resources.str_DestFilename;
            fsSendFile.searchButton.Visibility = Visibility.Collapsed;
        }

        private void btnRequestPDF_Click(object sender, RoutedEventArgs e)
        {
            // Each click handler forwards only when the DataContext is a SaveSendCtrl; with any
            // other DataContext the click does nothing.
            var c = DataContext as SaveSendCtrl;
            if (c != null)
                c.btnRequestPDF_Click(sender, e);
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as SaveSendCtrl;
            if (c != null)
                c.btnSave_Click(sender, e);
        }
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as SaveSendCtrl;
            if (c != null)
                c.btnSend_Click(sender, e);
        }
        
    }

    public class SaveSendCtrl : INotifyPropertyChangedImpl
    {
        Dictionary<string, long> _FileList;
        /// <summary>
        /// List of files which is displayed in File List text box
        /// </summary>
        public Dictionary<string, long> FileList
        {
            get { return _FileList; }
            set
            {
                // Comparison is by reference. Assigning the same dictionary again skips all
                // refresh steps, so in-place changes reach the bindings only through
                // UpdateBtnState, as the validation pass does.
                if (_FileList != value)
                {
                    _FileList = value;
                    FlushTempFileList();
                    ShowResult();
                    UpdateBtnState();
                    // Assigning true only raises the notification; the getter derives the real
                    // answer from FileList.
                    FileListNotEmpty = true;
                }
            }
        }
        public bool FileListNotEmpty
        {
            get { return FileList != null && 0 < FileList.Count;}
            private set
            {
                NotifyPropertyChanged("FileListNotEmpty");
            }
        }
        /// <summary>
        /// Files listed here are deleted on each new FileList assignment. The list has no setter,
        /// so entries are added through the returned instance.
        /// </summary>
        List<string> _TempFileList = new List<string>();
        public List<string> TempFileList
        {
            get { return _TempFileList; }
        }
        private void FlushTempFileList()
        {
            // Walks backwards so RemoveAt doesn't shift indices still to be visited. A file whose
            // SaveDelete returns false stays listed and is tried again on the next assignment.
            for ( int n = TempFileList.Count-1; 0 <= n; --n )
            {
                if ( FileUtil.SaveDelete(TempFileList[n]) )
                {
                    TempFileList.RemoveAt(n);
                }
            }
        }


        /// <summary>
        /// One converter instance is shared by FileListString and the missing-file report in
        /// ValidateFileListInvoked.
        /// </summary>
        IMultiValueConverter fileListConverter = new ConcatValueConverter();
        /// <summary>
        /// Calculate file list text, used for FileList and Send buttons
        /// </summary>
        public string FileListString
        {
            get
            {
                // A null or empty list yields the fixed text "default tt"; otherwise keys are
                // sorted and joined with "\r\n", passed as the converter parameter, one path per
                // line.
                if (FileList == null || FileList.Count == 0)
                    return "default tt";
                var arr = FileList.Keys.OrderBy(a => a).ToArray();
                return (string)fileListConverter.Convert(arr, typeof(string), "\r\n", System.Globalization.CultureInfo.InvariantCulture);

            }
            // The setter ignores its value and only raises PropertyChanged; UpdateBtnState assigns
            // null to it for that purpose, as it does for FileListCount.
            private set
            {
                NotifyPropertyChanged("FileListString");
            }
        }
        bool _SaveSendEnable;
        /// <summary>
        /// Enable controls, e.g. if some player is activated
        /// </summary>
        public bool SaveSendEnable{
            get { return _SaveSendEnable; }
            set
            {
                if (_SaveSendEnable != value)
                {
                    _SaveSendEnable = value;
                    NotifyPropertyChanged("SaveSendEnable");
                }
            }
        }

        /// <summary>
        /// Summery about file list count, used for FileList and Send buttons
        /// </summary>
        public string FileListCount
        {
            get
            {
                // A null list reads "no file", while an empty one reads "0 files selected"; three
                // entries give "3 files selected".
                if (FileList == null)
                    return "no file";
                else
                    return string.Format("{0} files selected", FileList.Keys.Count);
            }
            private set
            {
                NotifyPropertyChanged("FileListCount");
            }
        }

        /// <summary>
        /// -1 marks the cached total as stale.
        /// </summary>
        long _FileListSize = -1;
        
        /// <summary>
        /// Total size of files in FileList, used for FileList and Send buttons
        /// </summary>
        public long FileListSize
        {
            get {
                // The total is summed lazily on the first read after being marked stale, e.g.
                // entries of 100 and 250 bytes give 350, and is then cached until -1 is assigned
                // again. A null list gives 0.
                if (_FileListSize < 0)
                {
                    _FileListSize = 0;
                    if (FileList != null)
                    {
                        foreach (long l in FileList.Values)
                        {
                            _FileListSize += l;
                        }
                    }
                }
                return _FileListSize; 
            }
            set
            {
                // Negative values always pass this check, so assigning -1 raises PropertyChanged
                // even when the cache is already stale, making bindings re-read and recompute.
                if (_FileListSize != value || value < 0)
                {
                    _FileListSize = value;
                    NotifyPropertyChanged("FileListSize");
                }
            }
        }

        string _LastError;
        /// <summary>
        /// Variable for displaying last error message, e.g. File List is empty, File xy has transient fault etc.
        /// </summary>
        public string LastError
        {
            get { return _LastError; }
            set
            {
                if (_LastError != value)
                {
                    _LastError = value;
                    NotifyPropertyChanged("LastError");
                }
            }
        }

        string _LastErrorTT;
        /// <summary>
        /// Variable for displaying last error message tooltip, e.g. Exception message, e.g. invalid path in Send_cmd.cmd Send_err_Up or Send_err_Ex
        /// </summary>
        public string LastErrorTT
        {
            get { return _LastErrorTT; }
            set
            {
                if (_LastErrorTT != value)
                {
                    _LastErrorTT = value;
                    NotifyPropertyChanged("LastErrorTT");
                }
            }
        }

        #region support services
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveSendCtrl"/> class.
        /// </summary>
        public SaveSendCtrl(SaveSendController ssc)
        {
            // Binding itself to the view here is what lets the view's forwarding handlers reach
            // this instance; the message fields start empty.
            ssc.DataContext = this;
            ShowResult();
        }
        
        /// <summary>
        /// Callback from UI (SaveSendController.xaml) to open OpenFileDialog
        ///  Saved pdf will be included in AssemblyDir/Support Forms/_FileList.Support Request - Radar Detection Issue_.pdf
        /// </summary>
        public void btnRequestPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first associated command for .pdf is used later to open the working copy.
                // With none registered, an error is shown and nothing is copied.
                string[] pdfReaders = FiletypeUtil.GetAssociatedApps(".pdf");
                if ( pdfReaders.Length == 0)
                {
                    ShowResult(Properties.Resources.err_SupportFormsNoPdfReader);
                    return;
                }

                // The dialog appears when the current form file is missing or Shift is held,
                // letting the user pick another form. Cancelling returns, but the finally block
                // still schedules validation.
                if (!FileUtil.CheckIfFileExists(SupportForm) || SmartFrame.Generic.Keyboard.IsKeyDown(System.Windows.Forms.Keys.ShiftKey))
                {
                    var Dialog = new Microsoft.Win32.OpenFileDialog();
                    Dialog.Filter = "Support Form (*.pdf)|*.pdf";
                    Dialog.FileName = Path.GetFileName(SupportForm);   // Default Path File Name
                    Dialog.InitialDirectory = Path.GetDirectoryName(SupportForm);
                    if (true != Dialog.ShowDialog())
                        return;

                    // Choosing a different form deletes the PDF working copy already in the list
                    // and removes its entry, so GetWorkingCopy builds a fresh copy from the new
                    // form instead of reusing the old one. The entry is removed only if SaveDelete
                    // reports success.
                    if ( SupportForm != Dialog.FileName  &&  FileListNotEmpty )
                    {
                        string s = GetFromFileListByExtension(".pdf");
                        if ( FileUtil.SaveDelete(s) )
                        {
                            if ( FileList.ContainsKey(s) )
                                FileList.Remove(s);
                        }
                    }

                    SupportForm = Dialog.FileName;
                }
                // GetWorkingCopy returns null when the copy can't be made.
                string workingCopy = GetWorkingCopy(SupportForm);
                if (string.IsNullOrWhiteSpace(workingCopy))
                {
                    ShowResult(Properties.Resources.err_SupportFormsCreateWorkingCopy);
                    return;     // if we end here, error is already reported.
                }

                // The working copy is added with size 0, and the validation pass scheduled in
                // finally fills in its real size. When FileList already existed, the same
                // dictionary is assigned back, so its setter refreshes nothing.
                Dictionary<string, long> dir = (FileList == null) ? new Dictionary<string, long>() : FileList;
                if ( ! dir.ContainsKey(workingCopy) )
                    dir.Add(workingCopy, 0);

                FileList = dir;

                Process p = new Process();
                // The associated command is reduced to a program path by removing every double
                // quote and the "%1" placeholder. A quoted reader path followed by a quoted %1
                // becomes the bare path plus a trailing space, and the working copy is passed as
                // one quoted argument.
                string TempPath = pdfReaders[0].Replace("\"", "");
                if ( 0 <= TempPath.IndexOf("%1"))
                    TempPath = TempPath.Replace( "%1", "" );
                p.StartInfo.FileName = TempPath;
                p.StartInfo.Arguments = "\"" + workingCopy + "\"";
                p.Start();
            }
            catch (Exception ex)
            {
                // A failure while copying or launching the reader is reported with the exception
                // text as the tooltip.
                ShowResult(Properties.Resources.err_SupportFormsStartPDFReader, ex.Message);
            }
            finally
            {
                ValidateFileList();
            }
        }
        string _SupportForm;
        string SupportForm
        {
            // Defaults lazily to the form PDF in the Support Forms folder beside the executing
            // assembly. Once a form is picked through the dialog, that path is kept for the life
            // of this instance.
            get
            {
                if (String.IsNullOrWhiteSpace(_SupportForm))
                {
                    _SupportForm = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                    _SupportForm = Path.Combine(_SupportForm, @"Support Forms\Support Request - Radar Detection Issue.pdf");
                }
                return _SupportForm;
            }
            set
            {
                _SupportForm = value;
            }
        }
        private string GetWorkingCopy(string supportForm)
        {
            // A PDF already in the list is reused as the target. Otherwise the copy goes beside
            // the first listed file and is named after it: D:\rec\run1.dat gives D:\rec\run1 #
            // followed by the form's file name. With an empty list it goes beside the assembly
            // with a timestamp prefix.
            string finalFilename = GetFromFileListByExtension(".pdf");
            if ( String.IsNullOrWhiteSpace(finalFilename) )
            {
                if ( FileListNotEmpty )
                {
                    string prefix = Path.GetFileNameWithoutExtension(FileList.Keys.First());
                    finalFilename = GetWorkingCopyFilename(Path.GetDirectoryName(FileList.Keys.First()), supportForm, prefix);
                }
                else
                {
                    finalFilename = GetWorkingCopyFilename(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), supportForm);
                }
            }

            // A failed copy returns null, which the caller reports as an error.
            if (!FileUtil.SaveCopyIfNotExist(supportForm, finalFilename, FileAttributes.Normal))
                return null;

            return finalFilename;
        }
        private string GetFromFileListByExtension(string extensionWithDot)
        {
            if ( FileListNotEmpty )
            {
                foreach ( string f in FileList.Keys )
                {
                    // Only the file's extension is lowercased, so the argument must be lowercase:
                    // ".pdf" matches a.PDF, but ".PDF" matches nothing. Returns the first match in
                    // enumeration order, or null when there is none.
                    if ( extensionWithDot == Path.GetExtension(f).ToLower() )
                        return f;
                }
            }
            return null;
        }
        private string GetWorkingCopyFilename(string path, string supportForm, string prefix = null)
        {
            if (prefix == null)
                prefix = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
            return Path.Combine(path, prefix + " # " + Path.GetFileName(supportForm));
        }

        /// <summary>
        /// Lifecycle DRM - step 7:
        ///  - Callback from UI (SaveSendController.xaml) to open SaveFileDialog
        ///  - Zip file writeable to all files in FileList
        /// </summary>
        public void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty list returns at once, without scheduling validation.
            if (!FileListNotEmpty)
                return;
            try
            {
                // The suggested zip name is the first listed file with its extension changed to
                // .zip, in that file's folder.
                string packageName = Path.ChangeExtension(FileList.Keys.First(), ".zip");
                var sfd = new Microsoft.Win32.SaveFileDialog {
                    Filter = "Zip Files (*.zip)|*.zip",
                    DefaultExt = ".zip",
                    FileName = packageName
                };
                bool? result = sfd.ShowDialog();
                if (result == true)
                {
                    // The wait cursor is reset in finally, so it is cleared even when zipping
                    // throws.
                    Mouse.OverrideCursor = Cursors.Wait;
                    packageName = sfd.FileName;
                    ZipFileCreator.CreateZipFile(packageName, FileList.Keys);
                    // Success clears the message; an exception goes through ShowResult(Exception),
                    // which picks its message from the HResult.
                    ShowResult();
                }
            }
            catch (Exception ex)
            {
                ShowResult(ex);
            }
            finally
            {
                ValidateFileList();
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Lifecycle DRM - step 7:
        ///  - Callback from UI (SaveSendController.xaml) to open default E-mail client
        ///  - Send E-mail to support-desk of BrandProperty.SupportMailAddress
        /// </summary>
        public void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as saving; unlike the other handlers, this one does not schedule
            // validation afterwards.
            if (!FileListNotEmpty)
                return;
            try
            {
                var mail = new SmartFrame.WPF.Controls.eMailDialogBySystem();
                mail.To = Brand.SupportMailAddress;
                mail.ToName = Brand.SupportMailReceiver;
                mail.Subject = Brand.SupportMailSubject;
                mail.FromName = Resources.str_eMailDialog_DefaultName;

                string attachList =   "\n\n" +  Resources.str_eMailDialog_AttachmentsPrefix + ":";
                string msgPrefix =  	"\n\n" +  Resources.str_eMailDialog_AttachmentsPrefix + ":";
                var calculatedMailRecipientAttachments = new List<string>();
                // Keys are visited in sorted order, and only files that exist at this moment are
                // attached. Each file is listed in the message by name, with its size from
                // FileList formatted by ToPrettySizeString, so a freshly added PDF shows size 0
                // until validation has run.
                foreach (var file in FileList.Keys.OrderBy(a => a))
                {
                    if ( File.Exists(file) )
                    {
                        calculatedMailRecipientAttachments.Add(file);
                        attachList += "\n\t" + file;
                        msgPrefix += "\n\t" + Path.GetFileName(file);

                        string fileSize = " (" + Convert.ToDouble(FileList[file]).ToPrettySizeString( NetworkUtil.SizeSuffixes.bytes, true) + ")";
                        attachList += fileSize;
                        msgPrefix  += fileSize;
                    }
                }

                // With no existing file, Attachments is left unassigned.
                if (0 < calculatedMailRecipientAttachments.Count)
                {
                    // Workaround, because (mail.Attachment = ...) would not accept both cases of files 1. overwrite list of attachments and 2. add attachment
                    mail.Attachments = calculatedMailRecipientAttachments;
                }
                else
                {
                    attachList = string.Empty;
                }
                mail.Message = Resources.str_eMailDialog_EnterMessage + msgPrefix;
                // The boolean returned by Show picks the success or failure message.
                if (mail.Show())
                {
                    ShowResult(Properties.Resources.str_infoSendOk);
                }
                else
                {
                    ShowResult(Properties.Resources.err_SendFailed);
                }
            }
            catch (Exception ex)
            {
                ShowResult(ex);
            }
        }
        
        Delayer delayer;
        /// <summary>
        /// Reset delay to invoke validation
        /// </summary>
        public void ValidateFileList()
        {
            // One Delayer is created on the first call and then reused, given this instance and a
            // callback into ValidateFileListInvoked; each call starts it again.
            if (delayer == null)
            {
                delayer = new Delayer(1000, this, (o) => ValidateFileListInvoked(o));
            }
            delayer.Start();
        }
        private void ValidateFileListInvoked(object sender)
        {
            if ( ! FileListNotEmpty)
                return;
            List<string> filesNotFound = new List<string>();
            // Keys are copied to an array first because writing FileList[file] while enumerating
            // Keys invalidates the enumerator and throws. Existing files get their current length;
            // missing ones are collected but stay in the list.
            foreach (string file in FileList.Keys.ToArray())
            {
                try
                {
                    // An exception for one file is swallowed, so that file keeps its stored size
                    // and the loop continues.
                    if ( FileUtil.CheckIfFileExists(file) )
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        FileList[file] = fileInfo.Length;
                    }
                    else
                        filesNotFound.Add(file);
                }
                catch
                {
                }
            }
            // Missing files are reported sorted, one per line, as the tooltip of err_FilesMissing.
            // When all files exist no message is set, so an earlier message stays visible.
            if (0 < filesNotFound.Count)
            {
                var arr = filesNotFound.OrderBy(a => a).ToArray();
                string txt = (string)fileListConverter.Convert(arr, typeof(string), "\r\n", System.Globalization.CultureInfo.InvariantCulture);
                ShowResult(Properties.Resources.err_FilesMissing, txt);
            }
            // Runs in both cases so the size, text and count bindings reflect the updated sizes.
            UpdateBtnState();
        }

        /// <summary>
        /// Service routine
        /// </summary>
        public void ShowResult(string msg = "", string toolTip = "")
        {
            LastError = msg;
            // An empty tooltip falls back to the message, so both show the same text; calling with
            // no arguments clears both.
            LastErrorTT = string.IsNullOrEmpty(toolTip) ? msg : toolTip;
        }
        public void ShowResult(Exception ex)
        {
            string msg = string.Empty;
            string toolTip = string.Empty;
            if (ex != null)
            {
                toolTip = ex.Message;
                // That one HResult value selects the file-still-in-use message, and any other
                // exception gets the generic one. A null exception leaves both strings empty and
                // so clears the display.
                if (ex.HResult == -2147024864)
                {
                    msg = Properties.Resources.err_FileStillInUse;
                }
                else
                {
                    msg = Properties.Resources.err_Any;
                }
            }

            ShowResult(msg, toolTip);
        }

        /// <summary>
        /// Service routine
        /// </summary>
        private void UpdateBtnState()
        {
            // Each assignment only triggers a notification. The -1 marks the size cache stale so
            // the next read sums it again, and the null values are ignored by setters that just
            // raise PropertyChanged.
            FileListSize = -1;
            FileListString = null;
            FileListCount = null;
        }


        #endregion support services
    }
}
