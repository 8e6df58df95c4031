/*
 * Cuts one time window out of a set of recordings that share a clock, and writes each cut file in
 * its own format. getFile makes a path the main file, reset clears the shared state, and
 * FileListwithExt gathers the main file and its companions. getFileFormat then reads each file's
 * frequency, begin and end stamps and sets the main slider to the window that all files cover.
 * Slider handlers turn handle positions into millisecond labels and into the raw stamps
 * CutTimeStampBegin and CutTimeStampEnd. createNewFile has getFileStartEndPostion map those stamps
 * to positions in every file, then rewrites each file around the kept span, and the list is
 * reloaded afterwards.
 */
namespace SmartFrame.Modules.View.FileSplitter
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Basic;
    using DataPro.UMRR;
    using Microsoft.Win32;
    using SmartFrame.App.Module.IO;
    using SmartFrame.App.IO;
    using WPF.Controls;
    using Generic.TypeConverters;
    using SmartFrame.App.Forms;
    using SmartFrame.App.Manager;
    using SmartFrame.Modules.File.Video;

    public partial class SplitFile : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Turns a millisecond count into display text. Every slider label and result label in this
        /// control goes through its Convert call with an int number of milliseconds.
        /// </summary>
        MillisecondsTimeSpanConverter timeSpanConverter = new MillisecondsTimeSpanConverter();
        /// <summary>
        /// Text of the full overlapping span, set by getFileFormat. NewTimeperiode shows it after
        /// the slash in lblResult, so the label reads "selected / total".
        /// </summary>
        string globaltimePeriod = "";
        /// <summary>
        /// Path of the main file. reset enables the three companion checkboxes only when this is
        /// non-empty, so callers assign it before they call reset.
        /// </summary>
        string sFileName = string.Empty;
        string ext = string.Empty;
        /// <summary>
        /// Extension of the main file, dot included. createFile_Click appends it to the suggested
        /// output name.
        /// </summary>
        string sExt = string.Empty;
        /// <summary>
        /// Little-endian bytes of the clock frequency that getFileFormat or vidFile parsed most
        /// recently. reset replaces it with eight zero bytes.
        /// </summary>
        byte[] TimingClockFrequency = new byte[8];

        /// <summary>
        /// Maps each path that is cut together to its extension. getFileFormat,
        /// getFileStartEndPostion and createNewFile each walk its keys. AddMissingFile keeps at
        /// most one path per extension, and reset empties the map.
        /// </summary>
        Dictionary<string, string> FileListwithExt = new Dictionary<string, string>();
        Dictionary<string, long> FileListwithStartTimeStamp = new Dictionary<string, long>();
        /// <summary>
        /// Maps each loaded file's begin stamp to its end stamp; a file whose begin stamp is
        /// already a key adds nothing. getFileFormat takes the largest key and the smallest value,
        /// which bound the window that every file covers.
        /// </summary>
        Dictionary<long, long> SetTimeStamp = new Dictionary<long, long>();
        /// <summary>
        /// Filled by GetCycle with the byte position of each .umrr2 cycle mapped to that cycle's
        /// timestamp. createNewFile uses the key that follows the cut end to reach the next cycle.
        /// </summary>
        Dictionary<long, long> CycleTimeStampandPosition = new Dictionary<long, long>();
        /// <summary>
        /// Filled by GetdrxTimeStamp with each chunk timestamp mapped to the offset where that
        /// chunk starts. Adding a timestamp that is already present throws, which is why
        /// getFileStartEndPostion clears the map before it scans.
        /// </summary>
        Dictionary<long, long> DrxChunkPosition = new Dictionary<long, long>();
        /// <summary>
        /// Candidate offsets that GetLastTimeStampinCycle collects while it walks one cycle; the
        /// timestamp is read at the last of them. The list is shared, so each call clears it first.
        /// </summary>
        List<long> LastCycleTimeStampoDataBlock = new List<long>();
        /// <summary>
        /// Milliseconds from the global begin stamp to whichever handle was computed last. The
        /// handlers write it into that handle's text box right after computing it, so the order of
        /// computing and writing matters.
        /// </summary>
        int CurrentTime = 0;
        /// <summary>
        /// Milliseconds between the two main handles, kept up to date by NewTimeperiode. A value of
        /// zero makes createFile_Click ask before it writes anything.
        /// </summary>
        int timePeriod = 0;

        /// <summary>
        /// Raw clock stamps that bound the window all loaded files cover; they are the main
        /// slider's limits and the base for every millisecond label on it.
        /// </summary>
        private long GlobalTimingBeginStampValue = 0;
        private long GlobalTimingEndStampValue = 0;
        /// <summary>
        /// Step for the arrow buttons, in clock ticks per second of the global span, set at the end
        /// of getFileFormat. The arrow keys move by one hundredth of it. reset does not clear it.
        /// </summary>
        private long GlobalTimingOffset = 0;
        /// <summary>
        /// Begin stamp and frequency of the file that getFileFormat is parsing. After the loop, the
        /// frequency is set to that of the last file loaded without error, and it is used for every
        /// millisecond conversion.
        /// </summary>
        private long sourceTimingBeginStampValue = 0;
        private long SourceTimingClockFrequency = 0;

        /// <summary>
        /// Raw clock stamps picked with the main slider and set by SliderValueChange; zero means
        /// unset. getFileStartEndPostion then uses each file's last stamp as the end, and for
        /// .umrr2 it uses the first cycle as the begin.
        /// </summary>
        long CutTimeStampBegin = 0;
        long CutTimeStampEnd = 0;
        /// <summary>
        /// Per-format cut state for the .dr2, .drx, .vid, .umrr2 and .avi files. getFileFormat
        /// fills the header stamp and frequency bytes, getFileStartEndPostion fills the start and
        /// end positions, and createNewFile reads both.
        /// </summary>
        File dr2;
        File drx;
        File vid;
        File umrr2;
        File avi;

        /// <summary>
        /// Backing field for SourceFilename; it holds the base name after it has passed through
        /// Basic.FileUtil.ValidateFileName.
        /// </summary>
        string _SourceFilename;

        /// <summary>
        /// Sets up the fixed parts of the view once: prefix labels, drop targets, the tags that the
        /// switch statements match on, and the initial disabled state of the sliders. The four
        /// per-file sliders stay disabled and dimmed because they only display ranges. The main
        /// slider's handles are enabled when a file is picked through SFSearchButton_Click.
        /// </summary>
        public SplitFile()
        {
            this.InitializeComponent();
            fsSplittFile.Prefix.Content = Properties.Resources.str_DestFilename;
            fsdr2x.Prefix.Content = Properties.Resources.str_DestFilename;
            fsumrr2.Prefix.Content = Properties.Resources.str_DestFilename;
            fsavi.Prefix.Content = Properties.Resources.str_DestFilename;

            fsSplittFile.Input.AllowDrop = true;
            // The drop handlers are attached here once for the life of the control; every other
            // handler is attached on Loaded and removed on Unloaded.
            fsSplittFile.Input.Drop += SFTextBox_Drop;
            fsdr2x.Input.AllowDrop = true;
            // These tag strings must match the case labels in SearchButton_Click and
            // OnKeyDownHandler. A mismatch leaves the dialog without a filter or leaves the
            // companion path empty.
            fsdr2x.searchButton.Tag = "btn_dr2x";
            fsdr2x.Input.Tag = "txtbx_dr2x";
            fsdr2x.Input.Drop += TextBox_Drop;
            fsumrr2.Input.AllowDrop = true;
            fsumrr2.searchButton.Tag = "btn_umrr2";
            fsumrr2.Input.Tag = "txtbx_umrr2";
            fsumrr2.Input.Drop += TextBox_Drop;
            fsavi.Input.AllowDrop = true;
            fsavi.searchButton.Tag = "btn_avi";
            fsavi.Input.Tag = "txtbx_avi";
            fsavi.Input.Drop += TextBox_Drop;
            
            // The text boxes of all four sliders cannot be edited by the user; their text is
            // written by the handlers and by getFileFormat.
            rsTimeOffset.LowerValueTxt.Width = 60;
            rsTimeOffset.UpperValueTxt.Width = 60;
            rsTimeOffset.LowerSlider.IsEnabled = false;
            rsTimeOffset.UpperSlider.IsEnabled = false;
            rsTimeOffset.LowerValueTxt.IsEnabled = false;
            rsTimeOffset.UpperValueTxt.IsEnabled = false;

            rsDr2xTimeOffset.LowerValueTxt.Width = 60;
            rsDr2xTimeOffset.UpperValueTxt.Width = 60;
            rsDr2xTimeOffset.LowerValueTxt.IsEnabled = false;
            rsDr2xTimeOffset.UpperValueTxt.IsEnabled = false;
            rsDr2xTimeOffset.LowerSlider.Opacity = 0.6;
            rsDr2xTimeOffset.UpperSlider.Opacity = 0.6;
            rsDr2xTimeOffset.LowerSlider.IsEnabled = false;
            rsDr2xTimeOffset.UpperSlider.IsEnabled = false;

            rsUmrr2TimeOffset.LowerValueTxt.Width = 60;
            rsUmrr2TimeOffset.UpperValueTxt.Width = 60;
            rsUmrr2TimeOffset.LowerValueTxt.IsEnabled = false;
            rsUmrr2TimeOffset.UpperValueTxt.IsEnabled = false;
            rsUmrr2TimeOffset.LowerSlider.Opacity = 0.6;
            rsUmrr2TimeOffset.UpperSlider.Opacity = 0.6;
            rsUmrr2TimeOffset.LowerSlider.IsEnabled = false;
            rsUmrr2TimeOffset.UpperSlider.IsEnabled = false;

            rsAviTimeOffset.LowerValueTxt.Width = 60;
            rsAviTimeOffset.UpperValueTxt.Width = 60;
            rsAviTimeOffset.LowerValueTxt.IsEnabled = false;
            rsAviTimeOffset.UpperValueTxt.IsEnabled = false;
            rsAviTimeOffset.LowerSlider.Opacity = 0.6;
            rsAviTimeOffset.UpperSlider.Opacity = 0.6;
            rsAviTimeOffset.LowerSlider.IsEnabled = false;
            rsAviTimeOffset.UpperSlider.IsEnabled = false;

            // Enabled only at the end of a getFileFormat run that produced a global window.
            btnCreateFile.IsEnabled = false;

            // Loaded and Unloaded fire each time the control enters or leaves the visual tree.
            // Showing it again therefore runs reset and rewires the handlers.
            this.Loaded += FileSplitter_Loaded;
            this.Unloaded += FileSplitter_Unloaded;
        }

        /// <summary>
        /// Called from the Loaded handler: it clears all state with reset, binds the main slider's
        /// text boxes and attaches the handlers. Every += here has a matching -= in
        /// UnloadControlElements. Removing through a new delegate works because delegates compare
        /// equal by target and method.
        /// </summary>
        private void LoadControlElements()
        {
            reset();

            // Two-way bindings to lowerTimeSlider and higherTimeSlider on the element named root,
            // converted through timeSpanConverter. The handlers below also assign Text directly.
            rsTimeOffset.LowerValueTxt.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding { ElementName = "root", Converter = timeSpanConverter, Path = new PropertyPath("lowerTimeSlider"), Mode = System.Windows.Data.BindingMode.TwoWay});
            rsTimeOffset.UpperValueTxt.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding { ElementName = "root", Converter = timeSpanConverter, Path = new PropertyPath("higherTimeSlider"), Mode = System.Windows.Data.BindingMode.TwoWay});

            btnSilderLeft.Click += new RoutedEventHandler(BtnSilderLeft_Click);
            btnSilderRight.Click += new RoutedEventHandler(BtnSilderRight_Click);
            fsSplittFile.searchButton.Click += new RoutedEventHandler(SFSearchButton_Click);
            fsdr2x.searchButton.Click += new RoutedEventHandler(SearchButton_Click);
            fsumrr2.searchButton.Click += new RoutedEventHandler(SearchButton_Click);
            fsavi.searchButton.Click += new RoutedEventHandler(SearchButton_Click);
            btnCreateFile.Click += new RoutedEventHandler(createFile_Click);

            rsTimeOffset.UpperValueChanged += new RoutedPropertyChangedEventHandler<double>(OnRangeSliderUpperValueChanged);
            rsTimeOffset.LowerValueChanged += new RoutedPropertyChangedEventHandler<double>(OnRangeSliderLowerValueChanged);

            // The mouse-down and mouse-up pairs switch the PreviewMouseMove handlers on and off,
            // so dragging refreshes the labels only while a button is held.
            rsTimeOffset.LowerSlider.PreviewMouseDown += new MouseButtonEventHandler(OnLowerSliderMouseDown);
            rsTimeOffset.LowerSlider.PreviewKeyDown += new KeyEventHandler(OnSliderKeyDown);

            rsTimeOffset.UpperSlider.PreviewKeyDown += new KeyEventHandler(OnSliderKeyDown);
            rsTimeOffset.LowerSlider.PreviewMouseUp += new MouseButtonEventHandler(OnLowerSliderMouseUp);
            rsTimeOffset.UpperSlider.PreviewMouseDown += new MouseButtonEventHandler(OnUpperSliderMouseDown);
            rsTimeOffset.UpperSlider.PreviewMouseUp += new MouseButtonEventHandler(OnUpperSliderMouseUp);

            // PreviewDragOver is marked handled on every input box, so the Drop handlers attached
            // in the constructor can receive file drops.
            fsSplittFile.Input.PreviewDragOver += new DragEventHandler(TextBox_PreviewDragOver);
            // Despite its name, this handler is attached to PreviewKeyUp, and it reacts to Return
            // only.
            fsSplittFile.Input.PreviewKeyUp += new KeyEventHandler(SFOnKeyDownHandler);

            fsdr2x.Input.PreviewDragOver += new DragEventHandler(TextBox_PreviewDragOver);
            fsdr2x.Input.PreviewKeyUp += new KeyEventHandler(OnKeyDownHandler);
            
            fsumrr2.Input.PreviewDragOver += new DragEventHandler(TextBox_PreviewDragOver);
            fsumrr2.Input.PreviewKeyUp += new KeyEventHandler(OnKeyDownHandler);

            fsavi.Input.PreviewDragOver += new DragEventHandler(TextBox_PreviewDragOver);
            fsavi.Input.PreviewKeyUp += new KeyEventHandler(OnKeyDownHandler);
        }

        /// <summary>
        /// Mirror of LoadControlElements, run from the Unloaded handler and from Dispose; each
        /// removal pairs with one attachment there.
        /// </summary>
        private void UnloadControlElements()
        {
            btnSilderLeft.Click -= new RoutedEventHandler(BtnSilderLeft_Click);
            btnSilderRight.Click -= new RoutedEventHandler(BtnSilderRight_Click);
            fsSplittFile.searchButton.Click -= new RoutedEventHandler(SFSearchButton_Click);
            fsdr2x.searchButton.Click -= new RoutedEventHandler(SearchButton_Click);
            fsumrr2.searchButton.Click -= new RoutedEventHandler(SearchButton_Click);
            fsavi.searchButton.Click -= new RoutedEventHandler(SearchButton_Click);
            btnCreateFile.Click -= new RoutedEventHandler(createFile_Click);

            rsTimeOffset.UpperValueChanged -= new RoutedPropertyChangedEventHandler<double>(OnRangeSliderUpperValueChanged);
            rsTimeOffset.LowerValueChanged -= new RoutedPropertyChangedEventHandler<double>(OnRangeSliderLowerValueChanged);
            rsTimeOffset.LowerSlider.PreviewKeyDown -= new KeyEventHandler(OnSliderKeyDown);
            rsTimeOffset.UpperSlider.PreviewKeyDown -= new KeyEventHandler(OnSliderKeyDown);
            rsTimeOffset.LowerSlider.PreviewMouseDown -= new MouseButtonEventHandler(OnLowerSliderMouseDown);
            rsTimeOffset.LowerSlider.PreviewMouseUp -= new MouseButtonEventHandler(OnLowerSliderMouseUp);
            rsTimeOffset.UpperSlider.PreviewMouseDown -= new MouseButtonEventHandler(OnUpperSliderMouseDown);
            rsTimeOffset.UpperSlider.PreviewMouseUp -= new MouseButtonEventHandler(OnUpperSliderMouseUp);
            
            fsSplittFile.Input.PreviewDragOver -= new DragEventHandler(TextBox_PreviewDragOver);
            fsSplittFile.Input.PreviewKeyUp -= new KeyEventHandler(SFOnKeyDownHandler);
            
            fsdr2x.Input.PreviewDragOver -= new DragEventHandler(TextBox_PreviewDragOver);
            fsdr2x.Input.PreviewKeyUp -= new KeyEventHandler(OnKeyDownHandler);
            
            fsumrr2.Input.PreviewDragOver -= new DragEventHandler(TextBox_PreviewDragOver);
            fsumrr2.Input.PreviewKeyUp -= new KeyEventHandler(OnKeyDownHandler);
            
            fsavi.Input.PreviewDragOver -= new DragEventHandler(TextBox_PreviewDragOver);
            fsavi.Input.PreviewKeyUp -= new KeyEventHandler(OnKeyDownHandler);
        }

        private void InitControlElements()
        {
        }

        private void DeinitControlElements()
        {
        }

        /// <summary>
        /// Returns the sanitized base name with ".*" appended, and raises PropertyChanged when it
        /// is set to a new value. createFile_Click strips the last two characters to get the base
        /// name back. For example, "run1" is returned as "run1.*" and becomes "run1_cut.dr2" for a
        /// .dr2 main file.
        /// </summary>
        public string SourceFilename
        {
            get
            {
                return this._SourceFilename + ".*";
            }
            set
            {
                if (this._SourceFilename != value)
                {
                    // Stores the result of Basic.FileUtil.ValidateFileName, called with "_" for
                    // both extra arguments, rather than value itself.
                    this._SourceFilename = Basic.FileUtil.ValidateFileName(value, "_", "_");
                    NotifyPropertyChanged("SourceFilename");
                }
            }
        }

        /// <summary>
        /// Returns the control to its empty state: all four sliders get a 0..0 range with blank
        /// text, every lookup collection is cleared, the timing fields are zeroed, and the
        /// companion panels are collapsed and emptied. Because FileListwithExt is cleared here too,
        /// callers add the main file after calling reset, and createFile_Click copies the list
        /// before calling it.
        /// </summary>
        private void reset()
        {
            //Reset Slider / Textbox - total
            rsTimeOffset.Minimum = 0;
            rsTimeOffset.Maximum = 0;
            rsTimeOffset.LowerValueTxt.Text = "";
            rsTimeOffset.UpperValueTxt.Text = "";

            //Reset Slider / Textbox - dr2x
            rsDr2xTimeOffset.Minimum = 0;
            rsDr2xTimeOffset.Maximum = 0;
            rsDr2xTimeOffset.LowerValueTxt.Text = "";
            rsDr2xTimeOffset.UpperValueTxt.Text = "";

            //Reset Slider / Textbox - umrr2
            rsUmrr2TimeOffset.Minimum = 0;
            rsUmrr2TimeOffset.Maximum = 0;
            rsUmrr2TimeOffset.LowerValueTxt.Text = "";
            rsUmrr2TimeOffset.UpperValueTxt.Text = "";

            //Reset Slider / Textbox - avi
            rsAviTimeOffset.Minimum = 0;
            rsAviTimeOffset.Maximum = 0;
            rsAviTimeOffset.LowerValueTxt.Text = "";
            rsAviTimeOffset.UpperValueTxt.Text = "";

            //Reset Dictionary
            FileListwithExt.Clear();
            FileListwithStartTimeStamp.Clear();
            SetTimeStamp.Clear();
            CycleTimeStampandPosition.Clear();
            DrxChunkPosition.Clear();
            LastCycleTimeStampoDataBlock.Clear();

            //Nulleinträge des Zeitbereichs
            GlobalTimingBeginStampValue = 0;
            GlobalTimingEndStampValue = 0;
            sourceTimingBeginStampValue = 0;
            SourceTimingClockFrequency = 0;
            CutTimeStampBegin = 0;
            CutTimeStampEnd = 0;
            ext = string.Empty;
            TimingClockFrequency = new byte[8];

            expDr2x.IsExpanded = false;
            ckbdr2xFile.IsChecked = false;
            fsdr2x.Input.Text = "";
            lblResultDr2x.Content = "";
            lblNewResultDr2x.Content = "";

            expUmrr2.IsExpanded = false;
            ckbumrr2File.IsChecked = false;
            fsumrr2.Input.Text = "";
            lblResultUmrr2.Content = "";
            lblNewResultUmrr2.Content = "";

            expAvi.IsExpanded = false;
            ckbaviFile.IsChecked = false;
            fsavi.Input.Text = "";
            lblResultAvi.Content = "";
            lblNewResultAvi.Content = "";

            // getFile and createFile_Click assign sFileName before calling reset, so the companion
            // checkboxes become usable once a file is chosen. At start-up the name is empty and
            // they stay disabled.
            if (sFileName == "")
            {
                ckbdr2xFile.IsEnabled = false;
                ckbumrr2File.IsEnabled = false;
                ckbaviFile.IsEnabled = false;
            }
            else
            {
                ckbdr2xFile.IsEnabled = true;
                ckbumrr2File.IsEnabled = true;
                ckbaviFile.IsEnabled = true;
            }
        }

        #region events
        /// <summary>
        /// Wires the handlers first, then runs the empty init hook, each time the control is
        /// loaded.
        /// </summary>
        private void FileSplitter_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadControlElements();
            InitControlElements();
        }

        /// <summary>
        /// Teardown runs in the reverse order of FileSplitter_Loaded.
        /// </summary>
        private void FileSplitter_Unloaded(object sender, RoutedEventArgs e)
        {
            DeinitControlElements();
            UnloadControlElements();
        }

        /// <summary>
        /// Reuses the Unloaded handler, which never reads its sender or event arguments, so passing
        /// null does no harm.
        /// </summary>
        public void Dispose()
        {
            FileSplitter_Unloaded(null, null);
        }

        /// <summary>
        /// Moves the upper handle one GlobalTimingOffset to the right, which is one second of clock
        /// ticks for spans of a second or more, and never past the global end. It then shows the
        /// handle's position in milliseconds from the global begin. It needs getFileFormat to have
        /// set SourceTimingClockFrequency, which is zero before any file loads.
        /// </summary>
        private void BtnSilderRight_Click(object sender, RoutedEventArgs e)
        {
            if (rsTimeOffset.UpperValue < GlobalTimingEndStampValue)
            {
                // Steps first and clamps afterwards, so a step that overshoots lands exactly on
                // GlobalTimingEndStampValue.
                rsTimeOffset.UpperValue += GlobalTimingOffset;
            }
            if (rsTimeOffset.UpperValue > GlobalTimingEndStampValue)
            {
                rsTimeOffset.UpperValue = GlobalTimingEndStampValue;
            }
            // Example: begin 1,000,000, upper 3,500,000 and a frequency of 1,000,000 Hz give
            // 1000.0 × 2,500,000 / 1,000,000 = 2500 ms.
            CurrentTime = (int)(1000.0 * (rsTimeOffset.UpperValue - GlobalTimingBeginStampValue) / SourceTimingClockFrequency);
            rsTimeOffset.UpperValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
            NewTimeperiode();
        }

        /// <summary>
        /// Mirrors BtnSilderRight_Click for the lower handle: one step left, clamped to the global
        /// begin. The text is measured from the global begin, so a handle sitting at the begin
        /// shows zero.
        /// </summary>
        private void BtnSilderLeft_Click(object sender, RoutedEventArgs e)
        {
            if (rsTimeOffset.LowerValue > GlobalTimingBeginStampValue)
            {
                rsTimeOffset.LowerValue -= GlobalTimingOffset;
            }
            if (rsTimeOffset.LowerValue < GlobalTimingBeginStampValue)
            {
                rsTimeOffset.LowerValue = GlobalTimingBeginStampValue;
            }
            CurrentTime = (int)(1000.0 * (rsTimeOffset.LowerValue - GlobalTimingBeginStampValue) / SourceTimingClockFrequency);
            rsTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
            NewTimeperiode();
        }

        /// <summary>
        /// Fine adjustment with the arrow keys: the focused handle moves by GlobalTimingOffset /
        /// 100, one hundredth of the button step. Integer division makes the step zero for offsets
        /// under 100 ticks. The lower handle stays between the global begin and the upper handle,
        /// and the upper handle stays between the lower handle and the global end. Other keys are
        /// ignored.
        /// </summary>
        private void OnSliderKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Left && e.Key != Key.Right)
                return;

            // Focus, not the event sender, decides which handle moves, because both sliders share
            // this handler.
            if (rsTimeOffset.LowerSlider.IsFocused)
            {
                if (e.Key == Key.Left)
                {
                    if (rsTimeOffset.LowerValue > GlobalTimingBeginStampValue)
                    {
                        rsTimeOffset.LowerValue -= GlobalTimingOffset / 100;
                    }
                    if (rsTimeOffset.LowerValue < GlobalTimingBeginStampValue)
                    {
                        rsTimeOffset.LowerValue = GlobalTimingBeginStampValue;
                    }
                }
                if (e.Key == Key.Right)
                {
                    if (rsTimeOffset.LowerValue < rsTimeOffset.UpperValue)
                    {
                        rsTimeOffset.LowerValue += GlobalTimingOffset / 100;
                    }
                    if (rsTimeOffset.LowerValue > rsTimeOffset.UpperValue)
                    {
                        rsTimeOffset.LowerValue = rsTimeOffset.UpperValue;
                    }
                }
                CurrentTime = (int)(1000.0 * (rsTimeOffset.LowerValue - GlobalTimingBeginStampValue) / SourceTimingClockFrequency);
                rsTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
                NewTimeperiode();
            }
            if (rsTimeOffset.UpperSlider.IsFocused)
            {
                if (e.Key == Key.Left)
                {
                    if (rsTimeOffset.UpperValue > rsTimeOffset.LowerValue)
                    {
                        rsTimeOffset.UpperValue -= GlobalTimingOffset / 100;
                    }
                    if (rsTimeOffset.UpperValue < rsTimeOffset.LowerValue)
                    {
                        rsTimeOffset.UpperValue = rsTimeOffset.LowerValue;
                    }
                }
                if (e.Key == Key.Right)
                {
                    if (rsTimeOffset.UpperValue < GlobalTimingEndStampValue)
                    {
                        rsTimeOffset.UpperValue += GlobalTimingOffset / 100;
                    }
                    if (rsTimeOffset.UpperValue > GlobalTimingEndStampValue)
                    {
                        rsTimeOffset.UpperValue = GlobalTimingEndStampValue;
                    }
                }
                CurrentTime = (int)(1000.0 * (rsTimeOffset.UpperValue - GlobalTimingBeginStampValue) / SourceTimingClockFrequency);
                rsTimeOffset.UpperValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
                NewTimeperiode();
            }
        }

        /// <summary>
        /// Starts tracking drag moves of the lower handle; OnLowerSliderMouseUp removes the same
        /// handler again.
        /// </summary>
        private void OnLowerSliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            rsTimeOffset.LowerSlider.PreviewMouseMove += new MouseEventHandler(OnLowerSliderMouseMove);
        }

        private void OnLowerSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            rsTimeOffset.LowerSlider.PreviewMouseMove -= new MouseEventHandler(OnLowerSliderMouseMove);
        }

        /// <summary>
        /// Each mouse move while the button is down recomputes both handle labels and both cut
        /// stamps.
        /// </summary>
        private void OnLowerSliderMouseMove(object sender, MouseEventArgs e)
        {
            SliderValueChange();
        }

        private void OnUpperSliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            rsTimeOffset.UpperSlider.PreviewMouseMove += new MouseEventHandler(OnUpperSliderMouseMove);
        }

        private void OnUpperSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            rsTimeOffset.UpperSlider.PreviewMouseMove -= new MouseEventHandler(OnUpperSliderMouseMove);
        }

        private void OnUpperSliderMouseMove(object sender, MouseEventArgs e)
        {
            SliderValueChange();
        }

        /// <summary>
        /// Value changes of either handle, whatever their source, go through the same recomputation
        /// as dragging.
        /// </summary>
        private void OnRangeSliderLowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValueChange();
        }

        private void OnRangeSliderUpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValueChange();
        }

        /// <summary>
        /// Recomputes both handles from the current slider values. CurrentTime is shared, so each
        /// handle's text is written right after its own SliderChanged call: upper first, then
        /// lower. The handle values, truncated to whole ticks, are stored as CutTimeStampEnd and
        /// CutTimeStampBegin. getFileStartEndPostion later matches these against each file's
        /// timestamps.
        /// </summary>
        private void SliderValueChange()
        {
            SliderChanged((long)rsTimeOffset.UpperValue);
            rsTimeOffset.UpperValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
            CutTimeStampEnd = (long)rsTimeOffset.UpperValue;
            SliderChanged((long)rsTimeOffset.LowerValue);
            rsTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
            CutTimeStampBegin = (long)rsTimeOffset.LowerValue;
        }

        /// <summary>
        /// Converts a raw slider value to milliseconds since the global begin and refreshes the
        /// period label. The arithmetic is integer, so fractions of a millisecond are dropped:
        /// 1,234,567 ticks past the begin at 1,000,000 Hz give 1234 ms.
        /// </summary>
        private void SliderChanged(long SliderValue)
        {
            CurrentTime = (int)(1000 * (SliderValue - GlobalTimingBeginStampValue) / SourceTimingClockFrequency);
            NewTimeperiode();
        }

        /// <summary>
        /// Return in the main input loads the typed path. Passing chkFile false makes getFile check
        /// existence and extension first, and no companion is added.
        /// </summary>
        private void SFOnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string fileName = fsSplittFile.Input.Text;
                getFile(fileName, false, "", false);
            }
        }

        /// <summary>
        /// Return in a companion input reloads the main file from its box. It also adds the path
        /// typed in the box that raised the event, chosen by that box's tag.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string fileName = fsSplittFile.Input.Text;
                string MissingFile = "";

                switch ((sender as TextBox).Tag.ToString())
                {
                    case "txtbx_dr2x": MissingFile = fsdr2x.Input.Text; break;
                    case "txtbx_umrr2": MissingFile = fsumrr2.Input.Text; break;
                    case "txtbx_avi": MissingFile = fsavi.Input.Text; break;
                }
                getFile(fileName, false, MissingFile, true);
            }
        }

        /// <summary>
        /// Recomputes the selected length in milliseconds and shows it as "selected / total".
        /// Example: handles 2,000,000 ticks apart at 1,000,000 Hz give 2000 ms.
        /// </summary>
        private void NewTimeperiode()
        {
            timePeriod = (int)(1000.0 * (rsTimeOffset.UpperValue - rsTimeOffset.LowerValue) / SourceTimingClockFrequency);
            string timespan = (string)timeSpanConverter.Convert(timePeriod, typeof(string), null, null);
            lblResult.Content = timespan + " / " + globaltimePeriod;
        }

        /// <summary>
        /// Writes the cut files, then reloads so the sliders show the source again. A zero-length
        /// selection asks first and stops only on No. After writing, the file list is set aside
        /// because reset empties it. reset and the name fields are then redone for the path in the
        /// main input box, the list is restored, and getAssociateFile and getFileFormat rebuild the
        /// ranges.
        /// </summary>
        private void createFile_Click(object sender, RoutedEventArgs e)
        {
            bool err = false;

            if (timePeriod == 0)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Properties.Resources.msgWarning, Properties.Resources.str_Attention, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                switch (result)
                {
                    case MessageBoxResult.No:
                        err = true;
                        break;
                }
            }

            if (err == false)
            {
                string newFileName = "";
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                // SourceFilename ends in ".*", so removing two characters restores the sanitized
                // base name before "_cut" and the main extension are appended.
                SaveFileDialog.FileName = SourceFilename.Remove(SourceFilename.Length - 2) + "_cut" + sExt;
                if (SaveFileDialog.ShowDialog() == true)
                {
                    // createNewFile catches its own exceptions, so the cursor reset that follows
                    // it runs after a failed write as well.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    newFileName = SaveFileDialog.FileName;
                    createNewFile(newFileName);
                    System.Windows.Input.Mouse.OverrideCursor = null;

                    int NOverwriteFiles;
                    // The count shown is the number of entries in FileListwithExt, the main file
                    // included; a single file gets the plain done message instead.
                    if (FileListwithExt.Count > 1)
                    {
                        NOverwriteFiles = FileListwithExt.Count;
                        System.Windows.MessageBox.Show(NOverwriteFiles.ToString() + " " + Properties.Resources.msgDone2);
                    }
                    else
                        System.Windows.MessageBox.Show(Properties.Resources.msgDone);

                    string fName = fsSplittFile.Input.Text;
                    // Copied because reset clears FileListwithExt. Once the copy is restored,
                    // getAssociateFile only looks for extensions the list still lacks.
                    Dictionary<string, string> FileNameswithExt = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> item in FileListwithExt)
                    {
                        FileNameswithExt.Add(item.Key, item.Value);
                    }

                    FileListwithExt.Clear();
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    sFileName = fName;
                    reset();
                    sExt = Path.GetExtension(sFileName);
                    SourceFilename = Path.GetFileNameWithoutExtension(fName);
                    ext = Path.GetExtension(sFileName);

                    foreach (KeyValuePair<string, string> item in FileNameswithExt)
                    {
                        FileListwithExt.Add(item.Key, item.Value);
                    }
                    FileNameswithExt.Clear();

                    getAssociateFile(sFileName);
                    getFileFormat();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }
        #endregion #events

        /// <summary>
        /// Turns the cut stamps into positions with getFileStartEndPostion, then writes one output
        /// per entry of FileListwithExt, each named like the chosen file but with its own
        /// extension. Each format is written in the layout getFileFormat reads back. Any exception
        /// ends the loop, so files after the failing one are not written. Out-of-memory errors are
        /// logged and followed by a forced collection; other errors go to ErrorManager.
        /// </summary>
        private void createNewFile(string newFileName)
        {
            byte[] HeaderByte = null;
            byte[] bufferByte = null;
            int extensionIndex = 0;
            int recordDataLength = 0;


            try
            {
                // Must run first: it fills StartPos, EndPos and the drx timestamps for every file.
                // An error while it scans, such as a file with no timestamps, ends the write
                // before any output is opened.
                getFileStartEndPostion();
                LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreateFiles);
                foreach (string Fname in FileListwithExt.Keys)
                {
                    // Keeps the chosen path and swaps in this file's extension: a chosen
                    // "run_cut.dr2" with a .umrr2 entry becomes "run_cut.umrr2". The name carries
                    // over between iterations, which works because the extension is replaced each
                    // time.
                    ext = Path.GetExtension(Fname);
                    extensionIndex = newFileName.LastIndexOf(".");
                    if (extensionIndex > 0)
                    {
                        newFileName = newFileName.Substring(0, extensionIndex);
                    }
                    newFileName += ext;
                    // Opened only to learn the source length, which the .umrr2 branch needs when
                    // the cut ends in the last cycle.
                    FileStream fst = System.IO.File.OpenRead(Fname);
                    long fileLength = fst.Length;
                    fst.Close();
                    // FileMode.Create replaces any existing file at that path.
                    BinaryWriter bw = new BinaryWriter(System.IO.File.Open(newFileName, FileMode.Create));

                    #region dr2
                    switch (ext)
                    {
                        // Output layout: 8 bytes of frequency, then the 8-byte stamp at StartPos,
                        // then the source bytes from StartPos + 8 up to and including the 8-byte
                        // stamp at EndPos. getFileFormat reads the frequency at 0, the begin at 8
                        // and the end in the last 8 bytes, so the output matches that layout.
                        case ".dr2":
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDr2);
                            HeaderByte = new byte[16];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(dr2.StartPos, SeekOrigin.Begin);
                                // The stamp at StartPos becomes the new begin stamp, so the header
                                // agrees with the first record that is kept.
                                br.Read(dr2.HeaderTimeStamp, 0, 8);
                            }
                            HeaderByte = dr2.TimingClockFrequency.Concat(dr2.HeaderTimeStamp).ToArray<byte>();
                            bw.Write(HeaderByte);
                            // Example: StartPos 48 and EndPos 128 copy 80 bytes, from source
                            // offset 56 to 135, which ends with the stamp that starts at 128.
                            UInt64 EndPosdea = (UInt64)(dr2.EndPos - dr2.StartPos);
                            bufferByte = new byte[1];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(dr2.StartPos + 8, SeekOrigin.Begin);
                                for (UInt64 i = 0; i < EndPosdea; i++)
                                {
                                    // Copies one byte per read and write, so the span is streamed
                                    // rather than held in memory.
                                    br.Read(bufferByte, 0, 1);
                                    bw.Write(bufferByte);
                                }
                            }
                            bw.Close();
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDr2 + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDone);
                            break;
                        #endregion dr2

                        #region drx
                        // Rebuilds the descriptor from the source's first 16 bytes, the stamp of
                        // the first kept chunk, the frequency, a new last-chunk offset and the 8
                        // source bytes at offset 40. It then copies whole chunks, from the start
                        // of the first kept chunk through the last kept chunk's timestamp.
                        case ".drx":
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDrx);
                            drx.FileDescriptor = new byte[Basic.FileDescriptor.SizeOf];

                            HeaderByte = new byte[16];
                            byte[] DescriptorOffset = new byte[8];
                            byte[] DescriptorBufferByte = new byte[8]; //40te Byte
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(0, SeekOrigin.Begin);
                                br.Read(HeaderByte, 0, 16);
                            }
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(drx.StartPos, SeekOrigin.Begin);
                                br.Read(drx.HeaderTimeStamp, 0, 8);
                            }
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(40, SeekOrigin.Begin);
                                br.Read(DescriptorBufferByte, 0, 8);
                            }
                            #region ChunkPosition
                            long m = DrxChunkPosition[drx.FirstTimeStamp]; //Position von Startposition des Chunks an der Timestamp anfängt
                            long n = DrxChunkPosition[drx.LastTimeStamp]; //Position von Endposition des Chunks an der Timestamp anfängt
                            // Example: a first kept chunk at 1,000, a last one at 5,000 and a
                            // descriptor size of 48 give 4,048, the last chunk's offset in the new
                            // file.
                            DescriptorOffset = BitConverter.GetBytes((n - m) + Basic.FileDescriptor.SizeOf); //Position des letzten Chunk + die Länge des Header
                            #endregion
                            drx.FileDescriptor = HeaderByte.Concat(drx.HeaderTimeStamp).Concat(drx.TimingClockFrequency).Concat(DescriptorOffset).Concat(DescriptorBufferByte).ToArray();

                            bw.Write(drx.FileDescriptor);
                            // drx.EndPos is the offset of the last kept chunk's timestamp, so
                            // adding 8 ends the copy right after it. A chunk start of 1,000 and an
                            // EndPos of 5,040 copy 4,048 bytes.
                            ulong EndPos = (ulong)(drx.EndPos + 8 - DrxChunkPosition[drx.FirstTimeStamp]);
                            bufferByte = new byte[1];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(DrxChunkPosition[drx.FirstTimeStamp], SeekOrigin.Begin);
                                for (ulong i = 0; i < EndPos; i++)
                                {
                                    br.Read(bufferByte, 0, 1);
                                    bw.Write(bufferByte);
                                }
                            }
                            bw.Close();
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDrx + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDone);
                            break;
                        #endregion drx

                        #region umrr2
                        // Writes the descriptor bytes kept by getFileFormat, whose first 16 bytes
                        // GetCycle refreshed from the file. It then copies the source from the
                        // first kept cycle key up to the cycle key at EndPos.
                        case ".umrr2":
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgUmrr2);
                            bw.Write(umrr2.FileDescriptor);
                            EndPos = (ulong)(umrr2.EndPos - umrr2.StartPos);
                            bufferByte = new byte[1];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(umrr2.StartPos, SeekOrigin.Begin);
                                for (ulong i = 0; i < EndPos; i++)
                                {
                                    br.Read(bufferByte, 0, 1);
                                    bw.Write(bufferByte);
                                }
                            }
                            //Rest des letzten Cycles
                            #region cycle metadata
                            if (umrr2.MetadDataBlokCycleDiscriptor != null)
                            {
                                // getFileFormat allocates these arrays when it finds the frequency
                                // repeated 40 bytes before the end. The trailer written here is 4
                                // + 8 + 8 + 32 = 52 bytes. That matches the offsets getFileFormat
                                // reads from the end: 4 bytes at -52, the end stamp at -48, the
                                // frequency at -40 and the block at -32.
                                if (umrr2.MetadDataBlokCycleDiscriptor.Length != 0)
                                {
                                    bw.Write(umrr2.MetadDataBlokCycleDiscriptor);
                                    long timemark = 0;
                                    long EndOfMetadatablok = 0;
                                    List<long> ListofCycles = CycleTimeStampandPosition.Keys.ToList();
                                    // The trailer's end stamp comes from the cycle after EndPos.
                                    // That cycle's key minus 4 is where GetCycle read the total it
                                    // compared, and GetLastTimeStampinCycle walks back from there.
                                    // When EndPos is the last key, the walk starts 4 bytes before
                                    // the end of the source.
                                    int position = ListofCycles.IndexOf(umrr2.EndPos);
                                    if (position + 1 < ListofCycles.Count)
                                    {
                                        EndOfMetadatablok = ListofCycles[(position + 1)];
                                        GetLastTimeStampinCycle(Fname, EndOfMetadatablok - 4, out timemark);
                                    }
                                    else
                                    {
                                        GetLastTimeStampinCycle(Fname, fileLength - 4, out timemark);
                                    }

                                    byte[] timeByte = new byte[8];
                                    timeByte = BitConverter.GetBytes(timemark);
                                    bw.Write(timeByte);
                                    bw.Write(umrr2.TimingClockFrequency);
                                    bw.Write(umrr2.MetadDataBlok);
                                }
                            }
                            #endregion
                            bw.Close();
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgUmrr2 + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDone);
                            break;
                        #endregion umrr2

                        #region vid + avi
                        // Output layout: the 8-byte stamp at StartPos and then the frequency, the
                        // reverse of the .dr2 header order. After that come the records in
                        // between, the frequency again, and the 8 bytes found at EndPos as a
                        // trailer.
                        case ".vid":
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgVid);
                            HeaderByte = new byte[16];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(vid.StartPos, SeekOrigin.Begin);
                                br.Read(vid.HeaderTimeStamp, 0, 8);
                            }
                            HeaderByte = vid.HeaderTimeStamp.Concat(vid.TimingClockFrequency).ToArray();
                            bw.Write(HeaderByte);
                            // The whole span is read into one array whose size is an int. Example:
                            // StartPos 0 and EndPos 400 read 384 bytes starting at offset 16, past
                            // the source header. A non-zero StartPos reads from StartPos + 8
                            // instead.
                            recordDataLength = (int)(vid.EndPos - 16 - vid.StartPos);
                            bufferByte = new byte[recordDataLength];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                if (vid.StartPos == 0)
                                {
                                    br.BaseStream.Seek(vid.StartPos + 16, SeekOrigin.Begin);
                                }
                                else
                                {
                                    br.BaseStream.Seek(vid.StartPos + 8, SeekOrigin.Begin);
                                }
                                br.Read(bufferByte, 0, recordDataLength);
                            }
                            bw.Write(bufferByte);
                            bw.Write(vid.TimingClockFrequency);
                            byte[] TrailerTimeStamp = new byte[8];
                            using (BinaryReader br = new BinaryReader(new FileStream(Fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                br.BaseStream.Seek(vid.EndPos, SeekOrigin.Begin);
                                br.Read(TrailerTimeStamp, 0, 8);
                            }
                            bw.Write(TrailerTimeStamp);
                            bw.Close();
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgVid + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDone);
                            break;

                        // The writer is closed before AviSplitter.createNewFile opens the same
                        // path itself; continue then moves on to the next file just as break
                        // would.
                        case ".avi":
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgAvi);
                            bw.Close();
                            // avi.StartPos and avi.EndPos come from the index scan: the stored
                            // 8-byte values for a .vid index, or one-based entry numbers for a
                            // .vidx index.
                            AviSplitter.createNewFile(Fname, newFileName, avi.StartPos, avi.EndPos);
                            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.logMsgCreatingFile + " " + Modules.View.FileSplitter.Properties.Resources.logMsgAvi + " " + Modules.View.FileSplitter.Properties.Resources.logMsgDone);
                            continue;
                            #endregion 
                    }
                }
            }

            catch (OutOfMemoryException OutOfMemory)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                LogFileManager.Instance.WriteToLogFile(string.Format("Terminating application unexpectedly... Out of Memory: {0}", OutOfMemory.Message));
                //release unmanaged memory as much as we can
                //Try to force a compaction on the LOH for next full blocking GC
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

                //Collect all generations of memory
                GC.Collect();
            }

            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                // Other failures are shown through ErrorManager at error level and written to the
                // log with the full exception text.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                LogFileManager.Instance.WriteToLogFile("Error: " + ex.ToString());
            }
            // Logged whether or not an exception was caught above.
            LogFileManager.Instance.WriteToLogFile(Modules.View.FileSplitter.Properties.Resources.msgDone2);
        }

        #region Search/DragEvents
        /// <summary>
        /// Companion browse button: the tag chooses the filter, then the main file in its box is
        /// reloaded together with the chosen companion. Passing chkFile false means the main path
        /// is checked again before loading.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string tag = (sender as Button).Tag.ToString();
            switch (tag)
            {
                case "btn_dr2x": openFileDialog.Filter = Properties.Resources.str_Files + " (*.dr2; *.drx)|*.dr2; *.drx"; break;
                case "btn_umrr2": openFileDialog.Filter = Properties.Resources.str_Files + " (*.umrr2)|*.umrr2"; break;
                case "btn_avi": openFileDialog.Filter = Properties.Resources.str_Files + " (*.avi)|*.avi"; break;
            }
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = fsSplittFile.Input.Text;
                string filenameEntry = openFileDialog.FileName;
                getFile(fileName, false, filenameEntry, true);
            }
        }

        /// <summary>
        /// Main browse button: it enables the main slider handles, which the drop and Return paths
        /// leave unchanged. Passing chkFile true makes getFile skip its existence and extension
        /// check for the dialog result.
        /// </summary>
        private void SFSearchButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Properties.Resources.str_Files + " (*.dr2; *.drx; *.umrr2; *.avi)|*.dr2; *.drx; *.umrr2; *.avi|dr2/x " + Properties.Resources.str_Files + " (*.dr2; *.drx)|*.dr2; *.drx| Umrr2 " + Properties.Resources.str_Files + " (*.umrr2)|*.umrr2| Video " + Properties.Resources.str_Files + " (*.avi)|*.avi";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog() == true)
            {
                this.rsTimeOffset.LowerSlider.IsEnabled = true;
                this.rsTimeOffset.UpperSlider.IsEnabled = true;
                string fileName = openFileDialog.FileName;
                getFile(fileName, true, "", false);
            }
        }

        /// <summary>
        /// Main input drop: only the first dropped path is used. It is written into the box, read
        /// back through e.Source, then loaded with validation and without a companion.
        /// </summary>
        private void SFTextBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] data = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (data != null && data.Length != 0)
                {
                    ((TextBox)sender).Text = data[0];
                    string fileName = (e.Source as TextBox).Text;
                    getFile(fileName, false, "", false);
                }
            }
        }

        /// <summary>
        /// Companion input drop: the first dropped path goes into that companion box and is passed
        /// as the missing file, while the main file is reloaded from its own box.
        /// </summary>
        private void TextBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] data = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (data != null && data.Length != 0)
                {
                    ((TextBox)sender).Text = data[0];
                    string fileName = fsSplittFile.Input.Text;
                    string MissingFile = (e.Source as TextBox).Text;
                    getFile(fileName, false, MissingFile, true);
                }
            }
        }

        /// <summary>
        /// A TextBox handles drag-over itself and refuses file data, so marking the preview event
        /// handled lets these boxes accept dropped files.
        /// </summary>
        private void TextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Adds a user-chosen companion to FileListwithExt and shows it in its panel; it does
        /// nothing when enable is false. A path that does not exist, or has another extension,
        /// shows the wrong-file message and clears the panel for that extension. An empty path
        /// reaches that branch too, with no panel to clear.
        /// </summary>
        private void AddMissingFile(string fileName, bool enable)
        {
            if (enable)
            {
                string extention = Path.GetExtension(fileName);
                bool check = false;
                if (System.IO.File.Exists(fileName))
                {
                    if (extention == ".dr2" || extention == ".drx"
                        || extention == ".umrr2" || extention == ".avi")
                        check = true;
                }

                if (check)
                {
                    switch (extention)
                    {
                        case ".dr2":
                        case ".drx":
                            expDr2x.IsExpanded = true;
                            fsdr2x.Input.Text = fileName;
                            fsdr2x.ToolTip = fileName;
                            break;
                        case ".umrr2":
                            expUmrr2.IsExpanded = true;
                            fsumrr2.Input.Text = fileName;
                            fsumrr2.ToolTip = fileName;
                            break;
                        case ".avi":
                            expAvi.IsExpanded = true;
                            fsavi.Input.Text = fileName;
                            fsavi.ToolTip = fileName;
                            break;
                    }

                    // Entries are removed from a snapshot made by ToList, because removing from a
                    // dictionary while enumerating it throws. This keeps one path per extension,
                    // so a companion with the main file's extension replaces the main file. .dr2
                    // and .drx count as different extensions.
                    if (FileListwithExt.ContainsValue(extention) == true)
                    {
                        //Remove old Filename form List
                        foreach (KeyValuePair<string, string> filnameKey in FileListwithExt.Where(kvp => kvp.Value == extention).ToList())
                        {
                            FileListwithExt.Remove(filnameKey.Key);
                        }
                    }
                    FileListwithExt.Add(fileName, extention);
                }
                else
                {
                    System.Windows.MessageBox.Show(Properties.Resources.msgWrongFile, Properties.Resources.str_Attention, MessageBoxButton.OK, MessageBoxImage.Stop);
                    switch (extention)
                    {
                        case ".dr2":
                        case ".drx":
                            expDr2x.IsExpanded = false;
                            fsdr2x.Input.Text = "";
                            fsdr2x.ToolTip = "";
                            break;
                        case ".umrr2":
                            expUmrr2.IsExpanded = false;
                            fsumrr2.Input.Text = "";
                            fsumrr2.ToolTip = "";
                            break;
                        case ".avi":
                            expAvi.IsExpanded = false;
                            fsavi.Input.Text = "";
                            fsavi.ToolTip = "";
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Entry point for loading. With chkFile false, the path must exist and end in .dr2, .drx,
        /// .umrr2 or .avi, compared case-sensitively; otherwise the message is shown, the main box
        /// is cleared and nothing else changes. A valid path becomes the main file, and the list is
        /// rebuilt in this order: reset, main file, chosen companion, name-matched companions, then
        /// getFileFormat.
        /// </summary>
        private void getFile(string fileName, bool chkFile, string MissingFile, bool enable)
        {
            if (chkFile == false)
            {
                string extention = Path.GetExtension(fileName);
                if (System.IO.File.Exists(fileName))
                {
                    if (extention == ".dr2" || extention == ".drx"
                        || extention == ".umrr2" || extention == ".avi")
                        chkFile = true;
                }

                if (chkFile == false)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.msgWrongFile, Properties.Resources.str_Attention, MessageBoxButton.OK, MessageBoxImage.Stop);
                    fsSplittFile.Input.Text = "";
                    chkFile = false;
                }
            }

            if (chkFile)
            {
                FileListwithExt.Clear(); //Filelist löschen für neues File;
                Mouse.OverrideCursor = Cursors.Wait;

                #region get FileinFormation
                // sFileName is set before reset, so reset enables the companion checkboxes.
                sFileName = fileName;
                fsSplittFile.Input.Text = sFileName;
                reset();
                sExt = Path.GetExtension(sFileName);
                SourceFilename = Path.GetFileNameWithoutExtension(sFileName);
                ext = Path.GetExtension(sFileName);
                FileListwithExt.Add(sFileName, ext);
                // The chosen companion is added before getAssociateFile, which skips extensions
                // already in the list, so a chosen file wins over a name-matched one.
                AddMissingFile(MissingFile, enable);
                getAssociateFile(sFileName);
                getFileFormat();
                Mouse.OverrideCursor = null;
                #endregion get FileinFormation
            }
        }
        #endregion Search/DragEvents

        #region GetInformation
        /// <summary>
        /// When the OneFileNameForAll setting is on, looks next to the main file for files with the
        /// same name and the other extensions, adds those that exist and logs the missing ones. The
        /// .dr2 and .drx lookups each run only while neither extension is in the list, so when both
        /// exist on disk the .dr2 file is taken.
        /// </summary>
        private void getAssociateFile(string fileName)
        {
            string filename = "";
            expFileAssociation.IsExpanded = true;
            if (SmartFrame.App.Forms.Controller.Controller.Instance.Settings.OneFileNameForAll)
            {
                #region NameController
                if (ext != ".dr2" || ext != ".drx")
                {
                    if (!FileListwithExt.ContainsValue(".dr2"))
                    {
                        if (!FileListwithExt.ContainsValue(".drx"))
                        {
                            filename = Path.ChangeExtension(fileName, ".dr2");
                            if (System.IO.File.Exists(filename))
                            {
                                FileListwithExt.Add(filename, ".dr2");
                                expDr2x.IsExpanded = true;
                                fsdr2x.Input.Text = filename;
                                fsdr2x.ToolTip = filename;
                            }
                            else
                            {
                                filename = Path.ChangeExtension(fileName, ".dr2");
                                LogFileManager.Instance.WriteToLogFile(filename + " " + Properties.Resources.logMsgFileNotFound);
                            }
                        }
                    }
                    else
                    {
                        filename = Path.ChangeExtension(fileName, ".dr2");
                        expDr2x.IsExpanded = true;
                        fsdr2x.Input.Text = filename;
                        fsdr2x.ToolTip = filename;
                    }
                    if (!FileListwithExt.ContainsValue(".drx"))
                    {
                        if (!FileListwithExt.ContainsValue(".dr2"))
                        {
                            filename = Path.ChangeExtension(fileName, ".drx");
                            if (System.IO.File.Exists(filename))
                            {
                                FileListwithExt.Add(filename, ".drx");
                                expDr2x.IsExpanded = true;
                                fsdr2x.Input.Text = filename;
                                fsdr2x.ToolTip = filename;
                            }
                            else
                            {
                                filename = Path.ChangeExtension(fileName, ".drx");
                                LogFileManager.Instance.WriteToLogFile(filename + " " + Properties.Resources.logMsgFileNotFound);
                            }
                        }
                    }
                    else
                    {
                        filename = Path.ChangeExtension(fileName, ".drx");
                        expDr2x.IsExpanded = true;
                        fsdr2x.Input.Text = filename;
                        fsdr2x.ToolTip = filename;
                    }
                }
                // For .umrr2 and .avi, the else branches only show the derived name in the panel
                // and leave the list unchanged.
                if (ext != ".umrr2")
                {
                    if (!FileListwithExt.ContainsValue(".umrr2"))
                    {
                        filename = Path.ChangeExtension(fileName, ".umrr2");
                        if (System.IO.File.Exists(filename))
                        {
                            FileListwithExt.Add(filename, ".umrr2");
                            expUmrr2.IsExpanded = true;
                            fsumrr2.Input.Text = filename;
                            fsumrr2.ToolTip = filename;
                        }
                        else
                        {
                            filename = Path.ChangeExtension(fileName, ".umrr2");
                            LogFileManager.Instance.WriteToLogFile(filename + " " + Properties.Resources.logMsgFileNotFound);
                        }
                    }
                    else
                    {
                        filename = Path.ChangeExtension(fileName, ".umrr2");
                        expUmrr2.IsExpanded = true;
                        fsumrr2.Input.Text = filename;
                        fsumrr2.ToolTip = filename;
                    }
                }
                else
                {
                    filename = Path.ChangeExtension(fileName, ".umrr2");
                    expUmrr2.IsExpanded = true;
                    fsumrr2.Input.Text = filename;
                    fsumrr2.ToolTip = filename;
                }
                // A same-name .vid is added to the list when it exists; it has no panel of its
                // own.
                if (ext != ".vid")
                {
                    if (!FileListwithExt.ContainsValue(".vid"))
                    {
                        filename = Path.ChangeExtension(fileName, ".vid");
                        if (System.IO.File.Exists(filename))
                            FileListwithExt.Add(filename, ".vid");
                    }
                }
                if (ext != ".avi")
                {
                    if (!FileListwithExt.ContainsValue(".avi"))
                    {
                        filename = Path.ChangeExtension(fileName, ".avi");
                        if (System.IO.File.Exists(filename))
                        {
                            FileListwithExt.Add(filename, ".avi");
                            expAvi.IsExpanded = true;
                            fsavi.Input.Text = filename;
                            fsavi.ToolTip = filename;
                        }
                        else
                        {
                            filename = Path.ChangeExtension(fileName, "avi");
                            LogFileManager.Instance.WriteToLogFile(filename + " " + Properties.Resources.logMsgFileNotFound);
                        }
                    }
                    else
                    {
                        filename = Path.ChangeExtension(fileName, ".avi");
                        expAvi.IsExpanded = true;
                        fsavi.Input.Text = filename;
                        fsavi.ToolTip = filename;
                    }
                }
                else
                {
                    filename = Path.ChangeExtension(fileName, ".avi");
                    expAvi.IsExpanded = true;
                    fsavi.Input.Text = filename;
                    fsavi.ToolTip = filename;
                }
                #endregion NameController
            }

            switch (ext)
            {
                case ("*.dr2"):
                    expDr2x.IsExpanded = true;
                    fsdr2x.Input.Text = fileName;
                    fsdr2x.ToolTip = fileName;
                    break;
                case ("*.drx"):
                    expDr2x.IsExpanded = true;
                    fsdr2x.Input.Text = fileName;
                    fsdr2x.ToolTip = fileName;
                    break;
                case ("*.umr2"):
                    expUmrr2.IsExpanded = true;
                    fsumrr2.Input.Text = fileName;
                    fsumrr2.ToolTip = fileName;
                    break;
                case ("*.avi"):
                    expAvi.IsExpanded = true;
                    fsavi.Input.Text = fileName;
                    fsavi.ToolTip = fileName;
                    //Find *.vid
                    if (!FileListwithExt.ContainsValue(".vid"))
                    {
                        filename = Path.ChangeExtension(fileName, ".vid");
                        if (System.IO.File.Exists(filename))
                            FileListwithExt.Add(filename, ".vid");
                    }
                    break;
            }
        }

        /// <summary>
        /// For each listed file, reads its clock frequency, begin stamp and end stamp, fills that
        /// format's slider range and length text, and records the pair in SetTimeStamp. A failing
        /// file is reported and skipped, so the others still load. The main slider then gets the
        /// window every loaded file covers: begins 100 and 150 with ends 900 and 1,000 give
        /// 150..900.
        /// </summary>
        private void getFileFormat()
        {
            int buffer = 0;
            long buffer2 = 0;
            long Start = 0;
            long End = 0;
            long Umrr2Start = 0;
            long Umrr2End = 0;
            long Apr = 0;
            long VidInP = 0;
            string timeSpanStart = "";
            string timeSpanEnd = "";
            string timeVidSpanStart = "";
            long loadedFrequency = 0;

            foreach (string item in FileListwithExt.Keys)
            {
                ext = Path.GetExtension(item);
                try
                {
                    sourceTimingBeginStampValue = 0;
                    SourceTimingClockFrequency = 0;
                    long timeStampStart = 0;

                    long buffer4 = 0;

                    FileStream fs = System.IO.File.OpenRead(item);
                    fs.Position = 0;
                    long fileLength = fs.Length;

                    switch (ext)
                    {
                        #region dr2_1
                        case (".dr2"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitialize + " " + Properties.Resources.logMsgDr2);

                            // Zeroing the positions here lets the scan in getFileStartEndPostion
                            // run instead of stopping at its early break.
                            dr2.HeaderTimeStamp = new byte[8];
                            dr2.EndPos = 0;
                            dr2.StartPos = 0;
                            dr2.TimingClockFrequency = new byte[8];

                            // A .dr2 file must be longer than one CDRNGMessageFrame plus the
                            // 16-byte header, otherwise it is treated as holding no data.
                            if (fileLength < Marshal.SizeOf(typeof(CDRNGMessageFrame)) + 16)
                            {
                                throw new System.Exception("No data in DR2-File!");
                            }

                            //Get File Begin Time
                            buffer2 = 0;
                            buffer4 = 0;
                            // Assembles a little-endian 64-bit value one byte at a time: bytes 40
                            // 42 0F 00 00 00 00 00 give 0x0F4240, which is 1,000,000.
                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }
                            SourceTimingClockFrequency = buffer4;
                            // A zero frequency would make every millisecond conversion divide by
                            // zero, so the file is rejected here.
                            if (SourceTimingClockFrequency == 0)
                            {
                                throw new Exception("Invalid DR2/X-File format: Time stamp frequency should not be zero");
                            }

                            buffer4 = 0;
                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }
                            sourceTimingBeginStampValue = buffer4;
                            Start = sourceTimingBeginStampValue;

                            //Get File End Time
                            fs.Position = fs.Length - 8;
                            buffer4 = 0;
                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }

                            // The end stamp is the last 8 bytes of the file; only
                            // getFileStartEndPostion reads the stamps in between.
                            timeStampStart = buffer4;
                            End = timeStampStart;

                            dr2.TimingClockFrequency = BitConverter.GetBytes(SourceTimingClockFrequency);
                            TimingClockFrequency = dr2.TimingClockFrequency;

                            // The first file with a given begin stamp wins; a later file with the
                            // same begin stamp adds no end stamp to the window.
                            if (!SetTimeStamp.ContainsKey(sourceTimingBeginStampValue))
                            {
                                SetTimeStamp.Add(sourceTimingBeginStampValue, timeStampStart);
                            }

                            // Length of this file in milliseconds, shown later beside the dr2x
                            // slider. Example: 5,000,000 ticks at 1,000,000 Hz give 5000 ms.
                            buffer = (int)((1000 * (timeStampStart - sourceTimingBeginStampValue)) / (SourceTimingClockFrequency));
                            timeSpanStart = (string)timeSpanConverter.Convert(buffer, typeof(string), null, null);

                            // The dr2x slider spans the file's own full range; after the loop its
                            // handles are narrowed to the global window.
                            rsDr2xTimeOffset.Minimum = Start;
                            rsDr2xTimeOffset.Maximum = End;
                            rsDr2xTimeOffset.LowerValue = Start;
                            rsDr2xTimeOffset.UpperValue = End;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitilisationComplete);
                            break;
                        #endregion dr2_1

                        #region drx1
                        case (".drx"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitialize + " " + Properties.Resources.logMsgDrx);
                            drx.HeaderTimeStamp = new byte[8];
                            drx.EndPos = 0;
                            drx.StartPos = 0;
                            drx.TimingClockFrequency = new byte[8];
                            drx.LastChunkPostion = 0;

                            // Files shorter than the descriptor are rejected before anything is
                            // read.
                            if (fileLength < Basic.FileDescriptor.SizeOf)
                            {
                                throw new System.Exception("Invalid DRX-File descriptor");
                            }

                            // The descriptor bytes are copied to unmanaged memory so
                            // Marshal.PtrToStructure can lay them over Basic.FileDescriptor; the
                            // memory is freed right after.
                            byte[] FileDescriptorBuffer = new byte[Basic.FileDescriptor.SizeOf];
                            if (fs.Read(FileDescriptorBuffer, 0, FileDescriptorBuffer.Length) != FileDescriptorBuffer.Length)
                            {
                                throw new System.Exception("Failed to read DRX-File descriptor");
                            }

                            IntPtr DrxFileDescriptorPtr = Marshal.AllocHGlobal(FileDescriptorBuffer.Length);
                            Marshal.Copy(FileDescriptorBuffer, 0, DrxFileDescriptorPtr, FileDescriptorBuffer.Length);
                            Basic.FileDescriptor drviFileDescriptor = (Basic.FileDescriptor)Marshal.PtrToStructure(DrxFileDescriptorPtr, typeof(Basic.FileDescriptor));
                            Marshal.FreeHGlobal(DrxFileDescriptorPtr);

                            // "DRX "
                            if (drviFileDescriptor.FileType != 542659140u)
                            {
                                throw new System.Exception("Not a DRX-File");
                            }

                            // Only versions up to 1.0 are accepted: 1.1 and 2.0 are rejected,
                            // while 0.9 and 1.0 pass.
                            if (drviFileDescriptor.MajorVersion > 1
                                || (drviFileDescriptor.MajorVersion == 1 && drviFileDescriptor.MinorVersion > 0))
                            {
                                throw new System.Exception("Cannot read DRX-File in a newer version " + drviFileDescriptor.MajorVersion + "." + drviFileDescriptor.MinorVersion + ", as only versions up to 1.0 supported");
                            }

                            SourceTimingClockFrequency = ((Basic.FileDescriptor)drviFileDescriptor).TimeStampFrequency;
                            sourceTimingBeginStampValue = ((Basic.FileDescriptor)drviFileDescriptor).TimeStamp;

                            drx.TimingClockFrequency = BitConverter.GetBytes(SourceTimingClockFrequency);
                            TimingClockFrequency = drx.TimingClockFrequency;
                            // Offset of the last chunk, taken from the descriptor;
                            // getFileStartEndPostion scans chunks up to this point.
                            drx.LastChunkPostion = ((Basic.FileDescriptor)drviFileDescriptor).FilePositionOfLastChunk;

                            timeStampStart = 0;
                            long NextChunkPosition = 0;

                            // The end stamp is the timestamp of the last chunk; this call also
                            // records that chunk in DrxChunkPosition.
                            GetdrxTimeStamp(fs, ((Basic.FileDescriptor)drviFileDescriptor).FilePositionOfLastChunk + 5, out timeStampStart, out NextChunkPosition);
                            NextChunkPosition = 0;

                            if (!SetTimeStamp.ContainsKey(sourceTimingBeginStampValue))
                            {
                                SetTimeStamp.Add(sourceTimingBeginStampValue, timeStampStart);
                            }

                            buffer = (int)((1000 * (timeStampStart - sourceTimingBeginStampValue)) / (SourceTimingClockFrequency));
                            timeSpanStart = (string)timeSpanConverter.Convert(buffer, typeof(string), null, null);

                            End = timeStampStart;
                            Start = sourceTimingBeginStampValue;
                            rsDr2xTimeOffset.Minimum = Start;
                            rsDr2xTimeOffset.Maximum = End;
                            rsDr2xTimeOffset.LowerValue = Start;
                            rsDr2xTimeOffset.UpperValue = End;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitilisationComplete);
                            break;
                        #endregion drx1

                        #region umrr2
                        case (".umrr2"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitialize + " " + Properties.Resources.logMsgUmrr2);
                            // The descriptor bytes are kept for createNewFile; GetCycle later
                            // overwrites their first 16 bytes from the file.
                            umrr2.FileDescriptor = new byte[Basic.FileDescriptor.SizeOf];
                            umrr2.TimingClockFrequency = new byte[8];
                            if (fileLength < Basic.FileDescriptor.SizeOf)
                            {
                                throw new System.Exception("Invalid UMRR2-File descriptor");
                            }

                            //Get the StartTime
                            buffer2 = 0;
                            buffer4 = 0;

                            // The code reads the begin stamp at offset 20 and the frequency at
                            // offset 28, each as 8 little-endian bytes.
                            fs.Position = 20;

                            // Start Time STamp
                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }

                            sourceTimingBeginStampValue = buffer4;

                            //SourceTimingClockFrequency
                            fs.Position = 28;
                            buffer4 = 0;

                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }
                            SourceTimingClockFrequency = buffer4;
                            umrr2.TimingClockFrequency = BitConverter.GetBytes(SourceTimingClockFrequency);
                            TimingClockFrequency = umrr2.TimingClockFrequency;
                            if (SourceTimingClockFrequency == 0)
                            {
                                throw new Exception("Invalid UMRR2-File format: Time stamp frequency should not be zero");
                            }

                            // If the 8 bytes that start 40 before the end equal the frequency, the
                            // rest of the trailer is read at fixed offsets from the end: 4 bytes
                            // at -52, the end stamp at -48 and a 32-byte block at -32. Otherwise
                            // the end stamp is found by walking the last cycle.
                            fs.Position = fs.Length - 40;
                            buffer4 = 0;

                            for (int x = 0; x < 8; x++)
                            {
                                buffer2 = fs.ReadByte();
                                buffer4 += buffer2 << x * 8;
                            }

                            if (buffer4 == (long)SourceTimingClockFrequency)
                            {
                                umrr2.MetadDataBlok = new byte[32];
                                umrr2.MetadDataBlokCycleDiscriptor = new byte[4];
                                fs.Position = fs.Length - 48;
                                buffer4 = 0;

                                //letzte Zyklustimestamp = MetadataBlokfinish
                                for (int x = 0; x < 8; x++)
                                {
                                    buffer2 = fs.ReadByte();
                                    buffer4 += buffer2 << x * 8;
                                }
                                timeStampStart = buffer4;

                                if (!SetTimeStamp.ContainsKey(sourceTimingBeginStampValue))
                                {
                                    SetTimeStamp.Add(sourceTimingBeginStampValue, timeStampStart);
                                }

                                // The stream is closed before the trailer is reread through a
                                // BinaryReader; the close after the switch then has no effect on
                                // the closed stream.
                                fs.Close();
                                using (BinaryReader br = new BinaryReader(new FileStream(item, FileMode.Open, FileAccess.Read, FileShare.Read)))
                                {
                                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                                    br.Read(umrr2.FileDescriptor, 0, Basic.FileDescriptor.SizeOf);

                                    br.BaseStream.Seek(fileLength - 32, SeekOrigin.Begin);
                                    br.Read(umrr2.MetadDataBlok, 0, 32);

                                    br.BaseStream.Seek(fileLength - 52, SeekOrigin.Begin);
                                    br.Read(umrr2.MetadDataBlokCycleDiscriptor, 0, 4);
                                }
                            }
                            else
                            {
                                fs.Close();
                                timeStampStart = 0;
                                // GetLastTimeStampinCycle starts from the last 4 bytes of the file
                                // and reads them as the length of the final cycle.
                                GetLastTimeStampinCycle(item, fileLength - 4, out timeStampStart);
                                if (!SetTimeStamp.ContainsKey(sourceTimingBeginStampValue))
                                {
                                    SetTimeStamp.Add(sourceTimingBeginStampValue, timeStampStart);
                                }
                            }

                            // Length text for the umrr2 slider. It is kept apart from the dr2x and
                            // avi texts, so each block after the loop knows whether its format was
                            // loaded.
                            buffer = (int)((1000 * (timeStampStart - sourceTimingBeginStampValue)) / (SourceTimingClockFrequency));
                            timeSpanEnd = (string)timeSpanConverter.Convert(buffer, typeof(string), null, null);

                            Umrr2End = timeStampStart;
                            Umrr2Start = sourceTimingBeginStampValue;

                            rsUmrr2TimeOffset.Minimum = Umrr2Start;
                            rsUmrr2TimeOffset.Maximum = Umrr2End;
                            rsUmrr2TimeOffset.LowerValue = Umrr2Start;
                            rsUmrr2TimeOffset.UpperValue = Umrr2End;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitilisationComplete);
                            break;
                        #endregion umrr2

                        #region vid
                        case (".vid"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitialize + " " + Properties.Resources.logMsgVid);

                            // A .vid entry only contributes to the window and has no slider of its
                            // own.
                            vidFile(fs, false, out timeStampStart);
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitilisationComplete);

                            break;

                        case (".avi"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitialize + " " + Properties.Resources.logMsgAvi);

                            // Timing for an .avi comes from an index file next to it, and a .vidx
                            // is used if one exists. Otherwise a 32-byte .vid supplies the start
                            // clock and frequency for a new .vidx; if the .vid is longer, or its
                            // read fails, it is used as it is. With no .vid at all, a .vidx is
                            // built from the current host time and host clock frequency.
                            RealTimeIO RTIOAvi = new RealTimeIO(true);
                            string AVIfilename = Path.ChangeExtension(item, ".vidx");
                            if (!System.IO.File.Exists(AVIfilename))
                            {
                                AVIfilename = Path.ChangeExtension(item, ".vid");
                                long startClock = 0;
                                long clockFrequency = RTIOAvi.HostTiming.ClockFrequency;

                                if (System.IO.File.Exists(AVIfilename))
                                {
                                    FileInfo vidFileInfo = new FileInfo(AVIfilename);
                                    if (vidFileInfo.Length == 32) // 16 Byte HEader + 16 byte Trailer
                                    {
                                        if (VidFileHelper.ReadClockAndFrequency(AVIfilename, out startClock, out clockFrequency))
                                        {
                                            AVIfilename = CreateValidVidFileFromAVI(item, ".vidx", startClock, clockFrequency);
                                        }
                                    }
                                }
                                else
                                {
                                    RTIOAvi.GetCurrentHostTimeStamp(ref startClock);
                                    AVIfilename = CreateValidVidFileFromAVI(item, ".vidx", startClock, clockFrequency);
                                }
                            }

                            // The .avi stream opened at the top of the loop is closed, and the
                            // index is read in its place.
                            fs.Close();
                            FileStream vfs = System.IO.File.OpenRead(AVIfilename);
                            vidFile(vfs, true, out timeStampStart);
                            vfs.Close();

                            // sourceTimingBeginStampValue and SourceTimingClockFrequency here are
                            // the values vidFile just read from the index header.
                            buffer = (int)((1000 * (timeStampStart - sourceTimingBeginStampValue)) / (SourceTimingClockFrequency));
                            timeVidSpanStart = (string)timeSpanConverter.Convert(buffer, typeof(string), null, null);

                            VidInP = timeStampStart;
                            Apr = sourceTimingBeginStampValue;

                            rsAviTimeOffset.Minimum = Apr;
                            rsAviTimeOffset.Maximum = VidInP;
                            rsAviTimeOffset.LowerValue = Apr;
                            rsAviTimeOffset.UpperValue = VidInP;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgInitilisationComplete);

                            break;
                            #endregion vid
                    }

                    fs.Close();
                    // Recorded only after the switch completes without an exception, so a failing
                    // file leaves the frequency used below unchanged.
                    loadedFrequency = SourceTimingClockFrequency;
                }
                catch (Exception ex)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                    LogFileManager.Instance.WriteToLogFile("Error: " + ex.ToString());
                }
            }

            // With no file loaded, the method returns before it touches the main slider or the
            // create button.
            if (SetTimeStamp.Count == 0 || loadedFrequency == 0)
            {
                return;
            }
            SourceTimingClockFrequency = loadedFrequency;
            // The largest begin and the smallest end bound the part of the time line that every
            // loaded file covers.
            GlobalTimingBeginStampValue = SetTimeStamp.Keys.Max();
            GlobalTimingEndStampValue = SetTimeStamp.Values.Min();

            // This uses the clock frequency of the last file loaded successfully in the loop
            // above.
            buffer = (int)((1000 * (GlobalTimingEndStampValue - GlobalTimingBeginStampValue)) / (SourceTimingClockFrequency));

            sFileName = FileListwithStartTimeStamp.FirstOrDefault(x => x.Value == GlobalTimingBeginStampValue).Key;
            ext = FileListwithExt.FirstOrDefault(x => x.Key == sFileName).Value;

            rsTimeOffset.Minimum = GlobalTimingBeginStampValue;
            rsTimeOffset.Maximum = GlobalTimingEndStampValue;
            globaltimePeriod = (string)timeSpanConverter.Convert(buffer, typeof(string), null, null);
            lblResult.Content = globaltimePeriod + " / " + globaltimePeriod;
            btnCreateFile.IsEnabled = true;
            // Clock ticks per second of the span, used as the arrow-button step: 5,000,000 ticks
            // over 5000 ms give 1,000,000. Spans under one second divide by 1, so one step covers
            // the whole span.
            GlobalTimingOffset = ((GlobalTimingEndStampValue - GlobalTimingBeginStampValue) / Math.Max(buffer / 1000, 1));
            CurrentTime = 0;
            timePeriod = 0;

            // Both handles start at the ends of the window; the lower text shows zero and the
            // upper text shows the full length.
            rsTimeOffset.LowerValue = GlobalTimingBeginStampValue;
            rsTimeOffset.UpperValue = GlobalTimingEndStampValue;
            rsTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(CurrentTime, typeof(string), null, null);
            rsTimeOffset.UpperValueTxt.Text = timeSpanConverter.Convert(buffer, typeof(string), null, null).ToString();

            // Scratch values shared by the three per-format blocks below; the later blocks reset
            // them before use.
            int spanMs = 0;
            int lowerMs = 0;
            int upperMs = 0;
            string lowerText = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
            string upperText = "";

            // Runs only if a .dr2 or .drx file loaded. Start + (GlobalTimingBeginStampValue -
            // Start) is simply the global begin, clamped into the file's own range, and the end is
            // handled the same way, so the handles mark the part of this file that is kept. Texts
            // are measured from the file's own start: Start 100, global begin 150 and 10 Hz give a
            // lower text of 5000 ms.
            if (timeSpanStart != "") //dr2
            {
                rsDr2xTimeOffset.LowerValue = Start + (GlobalTimingBeginStampValue - Start);
                if (rsDr2xTimeOffset.LowerValue < rsDr2xTimeOffset.Minimum)
                {
                    rsDr2xTimeOffset.LowerValue = rsDr2xTimeOffset.Minimum;
                }
                rsDr2xTimeOffset.UpperValue = End + (GlobalTimingEndStampValue - End);
                if (rsDr2xTimeOffset.UpperValue > rsDr2xTimeOffset.Maximum)
                {
                    rsDr2xTimeOffset.UpperValue = rsDr2xTimeOffset.Maximum;
                }

                lowerMs = (int)(1000 * (rsDr2xTimeOffset.LowerValue - Start) / (SourceTimingClockFrequency));
                lowerText = (string)timeSpanConverter.Convert(lowerMs, typeof(string), null, null);

                upperMs = (int)(1000 * (rsDr2xTimeOffset.UpperValue - Start) / (SourceTimingClockFrequency));
                upperText = (string)timeSpanConverter.Convert(upperMs, typeof(string), null, null);

                spanMs = (int)((1000 * (rsDr2xTimeOffset.UpperValue - rsDr2xTimeOffset.LowerValue)) / (SourceTimingClockFrequency));

                lblNewResultDr2x.Content = lowerText + " <--> " + upperText;
                // The label reads "kept length / file length".
                lblResultDr2x.Content = timeSpanConverter.Convert(spanMs, typeof(string), null, null) + " / " + timeSpanStart;

                rsDr2xTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
                rsDr2xTimeOffset.UpperValueTxt.Text = timeSpanStart;
            }

            // The same narrowing for the umrr2 slider, measured from that file's begin stamp.
            if (timeSpanEnd != "") //umrr2
            {
                spanMs = 0;
                lowerMs = 0;
                upperMs = 0;
                lowerText = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
                upperText = "";
                rsUmrr2TimeOffset.LowerValue = Umrr2Start + (GlobalTimingBeginStampValue - Umrr2Start);
                if (rsUmrr2TimeOffset.LowerValue < rsUmrr2TimeOffset.Minimum)
                {
                    rsUmrr2TimeOffset.LowerValue = rsUmrr2TimeOffset.Minimum;
                }
                rsUmrr2TimeOffset.UpperValue = Umrr2End + (GlobalTimingEndStampValue - Umrr2End);
                if (rsUmrr2TimeOffset.UpperValue > rsUmrr2TimeOffset.Maximum)
                {
                    rsUmrr2TimeOffset.UpperValue = rsUmrr2TimeOffset.Maximum;
                }

                lowerMs = (int)(1000 * (rsUmrr2TimeOffset.LowerValue - Umrr2Start) / (SourceTimingClockFrequency));
                lowerText = (string)timeSpanConverter.Convert(lowerMs, typeof(string), null, null);

                upperMs = (int)(1000 * (rsUmrr2TimeOffset.UpperValue - Umrr2Start) / (SourceTimingClockFrequency));
                upperText = (string)timeSpanConverter.Convert(upperMs, typeof(string), null, null);

                spanMs = (int)((1000 * (rsUmrr2TimeOffset.UpperValue - rsUmrr2TimeOffset.LowerValue)) / (SourceTimingClockFrequency));

                lblNewResultUmrr2.Content = lowerText + " <--> " + upperText;
                lblResultUmrr2.Content = timeSpanConverter.Convert(spanMs, typeof(string), null, null) + " / " + timeSpanEnd;

                rsUmrr2TimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
                rsUmrr2TimeOffset.UpperValueTxt.Text = timeSpanEnd;
            }

            // The same narrowing for the avi slider, measured from the begin stamp read from its
            // index.
            if (timeVidSpanStart != "")//avi
            {
                spanMs = 0;
                lowerMs = 0;
                upperMs = 0;
                lowerText = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
                upperText = "";
                rsAviTimeOffset.LowerValue = Apr + (GlobalTimingBeginStampValue - Apr);
                if (rsAviTimeOffset.LowerValue < rsAviTimeOffset.Minimum)
                {
                    rsAviTimeOffset.LowerValue = rsAviTimeOffset.Minimum;
                }
                rsAviTimeOffset.UpperValue = VidInP + (GlobalTimingEndStampValue - VidInP);
                if (rsAviTimeOffset.UpperValue > rsAviTimeOffset.Maximum)
                {
                    rsAviTimeOffset.UpperValue = rsAviTimeOffset.Maximum;
                }

                lowerMs = (int)(1000 * (rsAviTimeOffset.LowerValue - Apr) / (SourceTimingClockFrequency));
                lowerText = (string)timeSpanConverter.Convert(lowerMs, typeof(string), null, null);

                upperMs = (int)(1000 * (rsAviTimeOffset.UpperValue - Apr) / (SourceTimingClockFrequency));
                upperText = (string)timeSpanConverter.Convert(upperMs, typeof(string), null, null);

                spanMs = (int)((1000 * (rsAviTimeOffset.UpperValue - rsAviTimeOffset.LowerValue)) / (SourceTimingClockFrequency));

                lblNewResultAvi.Content = lowerText + " <--> " + upperText;
                lblResultAvi.Content = timeSpanConverter.Convert(spanMs, typeof(string), null, null) + " / " + timeVidSpanStart;

                rsAviTimeOffset.LowerValueTxt.Text = (string)timeSpanConverter.Convert(0, typeof(string), null, null);
                rsAviTimeOffset.UpperValueTxt.Text = timeVidSpanStart;
            }
        }

        /// <summary>
        /// Reads the timestamp of one drx chunk; position lies 5 bytes into the chunk, where a
        /// one-byte type is stored. Type 1 has its timestamp at position + 39. Type 2 has a 4-byte
        /// data length at position + 27 and its timestamp after that data, rounded up to 8 bytes.
        /// Any other type throws. The chunk start, position - 5, is recorded under the timestamp.
        /// </summary>
        private void GetdrxTimeStamp(FileStream fs, long position, out long timeStamp, out long nextChunkPosition)
        {
            nextChunkPosition = 0;
            long buffer = 0;
            long buffer2 = 0;
            timeStamp = 0;

            fs.Position = position;
            long chunkTypeId = fs.ReadByte();

            if (chunkTypeId == 1)
            {
                fs.Position = position + 39;
            }
            else if (chunkTypeId == 2)
            {
                fs.Position = position + 27;
                int buff = 0;

                int MessageDataLen2 = 0;
                for (int x = 0; x < 4; x++)
                {
                    buff = fs.ReadByte();
                    MessageDataLen2 += buff << x * 8;
                }

                // Rounds the length up to a multiple of 8: 13 becomes 16, while 16 and 0 stay as
                // they are.
                fs.Position = fs.Position + ((MessageDataLen2 + 7) / 8 * 8);

            }
            else
            {
                throw new Exception("Unknown message type " + chunkTypeId);
            }

            buffer2 = 0;
            for (int x = 0; x < 8; x++)
            {
                buffer = fs.ReadByte();
                buffer2 += buffer << x * 8;
            }

            timeStamp = buffer2;
            // The offset just past the timestamp, which is where the chunk scan in
            // getFileStartEndPostion continues.
            nextChunkPosition = fs.Position;

            // Add throws if two chunks carry the same timestamp, or if one chunk is read twice
            // without DrxChunkPosition being cleared in between.
            DrxChunkPosition.Add(timeStamp, position - 5);
        }

        /// <summary>
        /// Finds the last timestamp inside one .umrr2 cycle. position points at a 4-byte length,
        /// and the walk jumps back by that length. It then steps through blocks, skipping 16 bytes
        /// from the second block on, and reads a 4-byte length to skip that many bytes plus 4,
        /// noting each block's offset. The 8 bytes at the last noted offset are returned.
        /// </summary>
        private void GetLastTimeStampinCycle(string file, long position, out long TimeStepEnd)
        {
            TimeStepEnd = 0;
            LastCycleTimeStampoDataBlock.Clear();
            int buffer = 0;
            int buffer2 = 0;
            long buffer3 = 0;
            long buffer4 = 0;

            FileStream fs = System.IO.File.OpenRead(file);
            fs.Position = position;

            //Get Cycle length
            for (int x = 0; x < 4; x++)
            {
                buffer = fs.ReadByte();
                buffer2 += buffer << x * 8;
            }

            //set position to cycle start
            fs.Position = (position + 4) - buffer2 + 20;
            LastCycleTimeStampoDataBlock.Add(fs.Position - 16);

            int count = 1;
            // The walk stops at the first block that reaches or passes position; in the example, a
            // length of 100 read at 36 moves to 144 and ends it.
            while (fs.Position < position)
            {
                if (count > 1)
                {
                    LastCycleTimeStampoDataBlock.Add(fs.Position);
                    fs.Position += 16;
                }

                buffer2 = 0;
                for (int x = 0; x < 4; x++)
                {
                    buffer = fs.ReadByte();
                    buffer2 += buffer << x * 8;
                }

                //Add cyclelength to position;
                fs.Position = fs.Position + 4 + buffer2;
                count++;
            }

            fs.Position = LastCycleTimeStampoDataBlock[LastCycleTimeStampoDataBlock.Count - 1];
            buffer3 = 0;
            buffer4 = 0;
            for (int x = 0; x < 8; x++)
            {
                buffer3 = fs.ReadByte();
                buffer4 += buffer3 << x * 8;
            }
            TimeStepEnd = buffer4;
        }

        /// <summary>
        /// Builds CycleTimeStampandPosition for a .umrr2 file; umrr2.FileDescriptor must already be
        /// allocated, because its first 16 bytes are copied in. Each step skips 8 bytes, reads a
        /// length L, skips 4 + L bytes and adds 24 + L to a running total that starts at 8. When
        /// the next 4-byte value equals that total, the 8 bytes after it are stored as the next
        /// cycle's stamp.
        /// </summary>
        private void GetCycle(FileStream fs)
        {
            long buffer3 = 0;
            long buffer4 = 0;
            int buffer = 0;
            int buffer2 = 0;
            long lenght = 8;

            CycleTimeStampandPosition.Clear();


            fs.Position = 0;
            for (int x = 0; x < 16; x++)
            {
                umrr2.FileDescriptor[x] = (byte)fs.ReadByte();
            }

            //Get File First Time
            fs.Position = 20;
            for (int x = 0; x < 8; x++)
            {
                buffer3 = fs.ReadByte();
                buffer4 += buffer3 << x * 8;
            }
            // The first stamp is read at offset 20, leaving the position at 28, so it is stored
            // under key 16.
            CycleTimeStampandPosition.Add(fs.Position - 12, buffer4);

            while (true)
            {
                lenght += 24;
                buffer = 0;
                buffer2 = 0;
                fs.Position += 8;
                for (int x = 0; x < 4; x++)
                {
                    buffer = fs.ReadByte();
                    buffer2 += buffer << x * 8;
                }
                //Add Laenght of Cycle
                fs.Position = fs.Position + 4 + buffer2;
                lenght += buffer2;
                buffer2 = 0;
                for (int x = 0; x < 4; x++)
                {
                    buffer = fs.ReadByte();
                    buffer2 += buffer << x * 8;
                }
                fs.Position += 4;

                // Example from the first cycle: L = 100 gives a total of 132. If the value read
                // equals 132, the stamp is read at 152 and stored under key 148, and the total
                // restarts at 8.
                if (buffer2 == lenght)
                {
                    lenght = 8;

                    buffer3 = 0;
                    buffer4 = 0;

                    for (int x = 0; x < 8; x++)
                    {
                        buffer3 = fs.ReadByte();
                        buffer4 += buffer3 << x * 8;
                    }
                    CycleTimeStampandPosition.Add(fs.Position - 12, buffer4);

                    // The scan ends only after a stamp has been recorded within the last 52 bytes
                    // of the file.
                    if (fs.Position >= fs.Length - 52)
                    {
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Reads an index in the .vid layout through VidFileReader. Its header fills
        /// sourceTimingBeginStampValue and SourceTimingClockFrequency by reference, and the last 8
        /// bytes give the end stamp. videoFile chooses whether the vid or the avi state is reset
        /// and receives the frequency bytes. The begin/end pair goes into SetTimeStamp as for the
        /// other formats.
        /// </summary>
        private void vidFile(FileStream fs, bool videoFile, out long TimeStepEnd)
        {
            TimeStepEnd = 0;
            if (videoFile == false)
            {
                vid.HeaderTimeStamp = new byte[8];
                vid.EndPos = 0;
                vid.StartPos = 0;
                vid.TimingClockFrequency = new byte[8];
            }
            else
            {
                avi.HeaderTimeStamp = new byte[8];
                avi.EndPos = 0;
                avi.StartPos = 0;
                avi.TimingClockFrequency = new byte[8];
            }

            VidFileReader VF = new VidFileReader(fs);
            long SamplesCount = VF.SampleCount;
            long length = VF.Length;
            VF.ReadHeader(ref sourceTimingBeginStampValue, ref SourceTimingClockFrequency);
            bool buf = VF.IsEOS;

            if (SourceTimingClockFrequency == 0)
            {
                throw new Exception("Invalid VID-File format: Time stamp frequency should not be zero");
            }

            fs.Position = fs.Length - 8;
            long buffer3 = 0;
            long buffer4 = 0;
            for (int x = 0; x < 8; x++)
            {
                buffer3 = fs.ReadByte();
                buffer4 += buffer3 << x * 8;
            }
            TimeStepEnd = buffer4;

            if (videoFile == false)
            {
                // One assignment stores the bytes both in the format state and in the shared
                // TimingClockFrequency.
                TimingClockFrequency = vid.TimingClockFrequency = BitConverter.GetBytes(SourceTimingClockFrequency);
            }
            else
            {
                TimingClockFrequency = avi.TimingClockFrequency = BitConverter.GetBytes(SourceTimingClockFrequency);
            }

            if (!SetTimeStamp.ContainsKey(sourceTimingBeginStampValue))
            {
                SetTimeStamp.Add(sourceTimingBeginStampValue, TimeStepEnd);
            }
        }

        /// <summary>
        /// Returns the path next to the avi with the given extension. The file is created first
        /// only if it is absent and DXHelper.GetAVIInfo succeeds. The path is returned either way,
        /// so the caller's OpenRead fails if nothing was created.
        /// </summary>
        private string CreateValidVidFileFromAVI(string aviFilename, string ext, long startClock = 0, long clockFrequency = 0)
        {
            string vidFilename = Path.ChangeExtension(aviFilename, ext);
            long frameTime;
            long numSamples;

            if(!System.IO.File.Exists(vidFilename))
            {
                if (DXHelper.GetAVIInfo(aviFilename, out frameTime, out numSamples))
                {
                    VidFileHelper.CreateValidVidFile(vidFilename, startClock, clockFrequency, frameTime, numSamples);
                }
            }

            return vidFilename;
        }
        #endregion GetInformation

        #region start_endPostion
        /// <summary>
        /// Converts CutTimeStampBegin and CutTimeStampEnd into positions for each listed file: it
        /// scans the file's timestamps, picks the one nearest each cut stamp and stores where it
        /// was found. For an .avi, the scan runs over its .vidx or .vid index. Only out-of-memory
        /// errors are caught here; any other error closes the stream and propagates to
        /// createNewFile.
        /// </summary>
        private void getFileStartEndPostion()
        {
            FileStream fs = null;
            string VidFileName = "";
            foreach (string item in FileListwithExt.Keys)
            {
                ext = Path.GetExtension(item);

                try
                {
                    long buffer   = 0;
                    long buffer2 = 0;

                    if (ext == ".avi")
                    {
                        // The cut positions for an avi come from its companion index: .vidx if
                        // present, otherwise .vid.
                        VidFileName = Path.ChangeExtension(item, ".vidx");
                        if (!System.IO.File.Exists(VidFileName))
                        {
                            VidFileName = Path.ChangeExtension(item, ".vid");
                        }

                        fs = System.IO.File.OpenRead(VidFileName);
                    }
                    else
                    {
                        fs = System.IO.File.OpenRead(item);
                        fs.Position = 0;
                    }

                    long timeStamp = 0;
                    List<long> ListofTimeStamp = new List<long>();
                    Dictionary<long, long> PositionFilePoint = new Dictionary<long, long>();
                    long tempPosition;
                    long searchPositio;

                    switch (ext)
                    {
                        #region dr2
                        case (".dr2"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgDr2);
                            ListofTimeStamp.Clear();
                            PositionFilePoint.Clear();

                            buffer = 0;
                            buffer2 = 0;

                            // Stamps are read at offset 8 and then every 40 bytes (8, 48, 88,
                            // ...), each stored together with its offset.
                            tempPosition = 8;

                            while (tempPosition < fs.Length)
                            {
                                // getFileFormat zeroes these positions, so this break fires only
                                // when positions from an earlier scan are still set.
                                if ((dr2.StartPos != 0) && (dr2.EndPos != 0))
                                {
                                    break;
                                }

                                buffer2 = 0;
                                fs.Position = tempPosition;
                                for (int x = 0; x < 8; x++)
                                {
                                    buffer = fs.ReadByte();
                                    buffer2 += buffer << x * 8;

                                }

                                ListofTimeStamp.Add(buffer2);
                                PositionFilePoint.Add(tempPosition, buffer2);
                                tempPosition += 39;
                                tempPosition++;
                            }

                            // With no end picked on the slider, the file's last stamp is used.
                            if (CutTimeStampEnd == 0)
                            {
                                CutTimeStampEnd = ListofTimeStamp[ListofTimeStamp.Count - 1];
                            }

                            // Nearest-stamp search: Aggregate keeps x only when it is strictly
                            // closer, so ties go to the later stamp; stamps 100, 200, 300 with
                            // target 250 give 300. An empty list makes Aggregate throw. The offset
                            // is then looked up by value, taking the first offset that carries
                            // that stamp.
                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);
                            dr2.StartPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                            dr2.EndPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgDr2 + " " + Properties.Resources.logMsgDone);
                            break;
                        #endregion dr2

                        #region drx
                        case (".drx"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgDrx);
                            long nextChunkPosition = 0;
                            // Cleared because getFileFormat already recorded the last chunk;
                            // scanning it again would add the same timestamp and throw.
                            DrxChunkPosition.Clear(); //Dicitonary für zufällige Position von Chunks                          
                            ListofTimeStamp.Clear();
                            PositionFilePoint.Clear();
                            drx.FirstTimeStamp = 0;
                            drx.LastTimeStamp = 0;
                            timeStamp = 0;

                            // The scan starts at offset 48, and each next chunk is read right
                            // after the previous chunk's timestamp, until the chunk at
                            // LastChunkPostion has been read.
                            tempPosition = 48;

                            while (tempPosition <= drx.LastChunkPostion)
                            {
                                GetdrxTimeStamp(fs, tempPosition + 5, out timeStamp, out nextChunkPosition);
                                ListofTimeStamp.Add(timeStamp);
                                // Keyed by the offset of the chunk's timestamp; the chunk start is
                                // kept in DrxChunkPosition under the same timestamp for
                                // createNewFile.
                                PositionFilePoint.Add(nextChunkPosition - 8, timeStamp);
                                tempPosition = nextChunkPosition - 1;
                                tempPosition++;
                            }

                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);
                            drx.StartPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key; //Offset des Chunks
                            // FirstTimeStamp and LastTimeStamp are the keys createNewFile uses to
                            // find the chunk starts in DrxChunkPosition.
                            drx.FirstTimeStamp = timeStamp; //Timestemp vom Chunk

                            if (CutTimeStampEnd == 0)
                            {
                                CutTimeStampEnd = ListofTimeStamp[ListofTimeStamp.Count - 1];
                            }

                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                            drx.EndPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                            drx.LastTimeStamp = timeStamp;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgDrx + " " + Properties.Resources.logMsgDone);
                            break;
                        #endregion drx
                        #region umrr2
                        case (".umrr2"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgUmrr2);
                            // GetCycle fills CycleTimeStampandPosition; the positions are then
                            // looked up from the chosen stamps.
                            GetCycle(fs);
                            List<long> ListofCycles = CycleTimeStampandPosition.Values.ToList();

                            if (CutTimeStampEnd == 0)
                            {
                                CutTimeStampEnd = ListofCycles[ListofCycles.Count - 1];
                            }

                            // An unset begin takes the first cycle directly rather than searching
                            // for the stamp nearest zero.
                            if (CutTimeStampBegin == 0)
                            {
                                timeStamp = ListofCycles[0];
                            }
                            else
                            {
                                timeStamp = ListofCycles.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);

                            }
                            umrr2.StartPos = CycleTimeStampandPosition.FirstOrDefault(x => x.Value == timeStamp).Key;
                            timeStamp = ListofCycles.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                            umrr2.EndPos = CycleTimeStampandPosition.FirstOrDefault(x => x.Value == timeStamp).Key;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgUmrr2 + " " + Properties.Resources.logMsgDone);
                            break;
                        #endregion umrr2

                        #region vid_avi
                        case (".vid"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgVid);
                            ListofTimeStamp.Clear();
                            PositionFilePoint.Clear();
                            buffer = 0;
                            buffer2 = 0;
                            // Stamps are read at 0, then at 24, then every 16 bytes (40, 56, ...).
                            tempPosition = 0;

                            while (tempPosition < fs.Length)
                            {
                                if ((vid.StartPos != 0) && (vid.EndPos != 0))
                                {
                                    break;
                                }

                                buffer2 = 0;
                                fs.Position = tempPosition;
                                for (int x = 0; x < 8; x++)
                                {
                                    buffer = fs.ReadByte();
                                    buffer2 += buffer << x * 8;

                                }

                                ListofTimeStamp.Add(buffer2);
                                PositionFilePoint.Add(tempPosition, buffer2);
                                if (tempPosition == 0)
                                {
                                    // 23 plus the increment below gives 24; after that, 15 + 1
                                    // gives steps of 16.
                                    tempPosition = 23;
                                }
                                else
                                {
                                    tempPosition += 15;
                                }
                                tempPosition++;
                            }


                            if (CutTimeStampEnd == 0)
                            {
                                CutTimeStampEnd = ListofTimeStamp[ListofTimeStamp.Count - 1];
                            }

                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);
                            vid.StartPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                            vid.EndPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgVid + " " + Properties.Resources.logMsgDone);
                            break;

                        case (".avi"):
                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgAvi);
                            ListofTimeStamp.Clear();
                            PositionFilePoint.Clear();

                            tempPosition = 0;
                            searchPositio = 0;
                            buffer = 0;
                            buffer2 = 0;
                            // The extension of the index opened above decides how its entries are
                            // read.
                            string extVid = Path.GetExtension(VidFileName);

                            switch (extVid)
                            {
                                // .vid index: 16-byte entries from offset 16, each an 8-byte value
                                // stored as the key followed by an 8-byte timestamp; the last 16
                                // bytes are not read. StartPos and EndPos become the stored values
                                // of the entries nearest the cut stamps.
                                case (".vid"):
                                    {
                                        tempPosition = 0;
                                        searchPositio = 16;

                                        while (searchPositio < fs.Length - 16)
                                        {
                                            if ((avi.StartPos != 0) && (avi.EndPos != 0))
                                            {
                                                break;
                                            }

                                            buffer2 = 0;
                                            tempPosition = 0;
                                            fs.Position = searchPositio;
                                            for (int x = 0; x < 8; x++)
                                            {
                                                buffer = fs.ReadByte();
                                                tempPosition += buffer << x * 8;
                                            }

                                            for (int x = 0; x < 8; x++)
                                            {
                                                buffer = fs.ReadByte();
                                                buffer2 += buffer << x * 8;
                                            }

                                            ListofTimeStamp.Add(buffer2);
                                            PositionFilePoint.Add(tempPosition, buffer2);
                                            searchPositio += 15;
                                            searchPositio++;
                                        }

                                        if (CutTimeStampEnd == 0)
                                        {
                                            CutTimeStampEnd = ListofTimeStamp[ListofTimeStamp.Count - 1];
                                        }

                                        timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);
                                        avi.StartPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                                        timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                                        avi.EndPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                                    }
                                    break;

                                // .vidx index: stamps at 24, 40, 56, ... up to 16 bytes before the
                                // end, keyed by one-based entry number, so StartPos and EndPos
                                // become entry numbers.
                                default:
                                    {
                                        int count = 1;
                                        for (long x = 24; x < fs.Length - 16; x += 16)
                                        {
                                            if ((avi.StartPos != 0) && (avi.EndPos != 0))
                                            {
                                                break;
                                            }

                                            buffer2 = 0;
                                            fs.Position = x;
                                            for (int y = 0; y < 8; y++)
                                            {
                                                buffer = fs.ReadByte();
                                                buffer2 += buffer << y * 8;
                                            }
                                            ListofTimeStamp.Add(buffer2);
                                            PositionFilePoint.Add(count, buffer2);
                                            count++;
                                        }

                                        // Errors here, such as an empty index, only reset the
                                        // cursor; StartPos and EndPos then keep the values vidFile
                                        // left in them.
                                        try
                                        {
                                            if (CutTimeStampEnd == 0)
                                            {
                                                CutTimeStampEnd = ListofTimeStamp[ListofTimeStamp.Count - 1];
                                            }

                                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampBegin) < Math.Abs(y - CutTimeStampBegin)) ? x : y);
                                            avi.StartPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                                            timeStamp = ListofTimeStamp.Aggregate((x, y) => (Math.Abs(x - CutTimeStampEnd) < Math.Abs(y - CutTimeStampEnd)) ? x : y);
                                            avi.EndPos = PositionFilePoint.FirstOrDefault(x => x.Value == timeStamp).Key;
                                        }
                                        catch
                                        {
                                            System.Windows.Input.Mouse.OverrideCursor = null;
                                        }
                                    }
                                    break;
                            }

                            LogFileManager.Instance.WriteToLogFile(Properties.Resources.logMsgStartEndPosition + " " + Properties.Resources.logMsgAvi + " " + Properties.Resources.logMsgDone);
                            break;
                            #endregion vid_avi
                    }
                    fs.Close();
                }
                catch (OutOfMemoryException OutOfMemory)
                {
                    // The catch sits inside the loop, so after logging and a forced collection the
                    // scan goes on with the next file.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    LogFileManager.Instance.WriteToLogFile(string.Format("Terminating application unexpectedly... Out of Memory: {0}", OutOfMemory.Message));
                    //release unmanaged memory as much as we can
                    //Try to force a compaction on the LOH for next full blocking GC
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

                    //Collect all generations of memory
                    GC.Collect();
                }
                finally
                {
                    // Closes the stream on every path; closing the one already closed after the
                    // switch has no further effect.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }
        #endregion start_endPostion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised through NotifyPropertyChanged when SourceFilename changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property when at least one handler is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion //INotifyPropertyChanged Members
    }
}
