/*
 * User control that opens a help file named by FileName and lets the user hide the panel or opt
 * out of seeing it again. The checkbox writes NeverShowAgain, and its change callback raises the
 * bubbling NeverShowAgainChanged routed event for any container listening. DoShowHelp raises
 * ActionHook first, then resolves the path through FileUtil and launches it. A missing file or any
 * exception is reported through ErrorHook instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using System.IO;
using System.Diagnostics;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ShowHelp.xaml
    /// </summary>
    public partial class ShowHelp : UserControl
    {
        public static readonly DependencyProperty NeverShowAgainProperty = DependencyProperty.Register("NeverShowAgain", typeof(bool), typeof(ShowHelp),
            new PropertyMetadata(false, new PropertyChangedCallback(OnNeverShowAgainPropertyChanged)));

        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(ShowHelp),
            new PropertyMetadata(string.Empty));

        public static readonly RoutedEvent NeverShowAgainChangedEvent = EventManager.RegisterRoutedEvent(
            "NeverShowAgainChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShowHelp));

        public event RoutedEventHandler NeverShowAgainChanged 
        { 
            add { this.AddHandler(NeverShowAgainChangedEvent, value); }
            remove { this.RemoveHandler(NeverShowAgainChangedEvent, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, whether it was set from the
        /// checkbox, from code or by a binding.
        /// </summary>
        private static void OnNeverShowAgainPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {            
            (source as ShowHelp).RaiseEvent(new RoutedEventArgs(ShowHelp.NeverShowAgainChangedEvent));
        }  
        
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public bool NeverShowAgain
        {
            get { return (bool)GetValue(NeverShowAgainProperty); }
            set { SetValue(NeverShowAgainProperty, value); }
        }

        public ShowHelp()
        {
            InitializeComponent();
        }

        private void OncbNeverShowAgainChanged(object sender, RoutedEventArgs args)
        {
            // Copying the checkbox state into the dependency property is what triggers
            // NeverShowAgainChanged.
            this.NeverShowAgain = cbNeverShowAgain.IsChecked.Value;
        }

        private void OnbtnShowVideoClicked(object sender, RoutedEventArgs args)
        {
            this.DoShowHelp();
        }

        private void OnbtnHideClicked(object sender, RoutedEventArgs args)
        {
            // Only the inner grid collapses; the control stays in the tree and NeverShowAgain is
            // left as it was.
            this.gridMain.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True only when FileName is non-empty and resolves through FileUtil to an existing file,
        /// the same checks DoShowHelp makes before launching.
        /// </summary>
        public bool ValidHelp
        {
            get
            {
                if(string.IsNullOrEmpty(FileName))
                {
                    return false;
                }

                string path = FileUtil.GetAbsolutePath(FileName);

                return FileUtil.CheckIfFileExists(path);
            }
        }

        public void DoShowHelp()
        {
            try
            {
                // Raised before any checks, so ActionHook fires even when FileName is empty or the
                // file is missing.
                this.RaiseActionHookEvent();

                // An empty FileName ends the call quietly, with no error reported.
                if (!string.IsNullOrEmpty(FileName))
                {
                    string path = FileUtil.GetAbsolutePath(FileName);
                    if (!FileUtil.CheckIfFileExists(path))
                    {
                        this.RaiseErrorHookEvent(new FileNotFoundException(string.Empty, path));
                        return;
                    }
                    // Process.Start opens the file with whatever application the shell associates
                    // with it.
                    Process.Start(path);
                }                
            }
            catch(Exception ex)
            {
                // The inner try discards exceptions thrown by ErrorHook handlers, so DoShowHelp
                // never throws to its caller.
                try
                {
                    this.RaiseErrorHookEvent(ex);
                }
                catch { }
            }
        }

        public event EventHandler ActionHook;
        public event ErrorEventHandler ErrorHook;

        private void RaiseActionHookEvent()
        {
            if (ActionHook != null)
                ActionHook(this, new EventArgs());            
        }

        private void RaiseErrorHookEvent(Exception ex)
        {
            if (ErrorHook != null)
                ErrorHook(this, new ErrorEventArgs(ex));             
        }
     
    }
}
