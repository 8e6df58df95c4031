/*
 * Hosts a step-by-step page wizard in a WPF window. Its components are pages and nested catalogs,
 * either built from a master's flat menu or passed in directly. Their key controls fill a side
 * stack, while one page at a time fills the content area. Every move goes through gotoPage:
 * PageChanging subscribers may veto it; otherwise the old page closes, the new one opens and the
 * buttons are refreshed from its state. Header buttons (help, undo/redo, save, minimize) only
 * raise events and are shown only while subscribed. A configuration selector switches modes only
 * when the current page or a selectable buddy page accepts; closing the window disposes every
 * descendant component.
 */
using Microsoft.Win32;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;
using WinControls = System.Windows.Forms;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for wizard.xaml
    /// </summary>
    public partial class Wizard : Window, IWizard
    {
        /// <summary>
        /// The page shown in contentGrid. Button handlers, key handling and updateKeyControl
        /// dereference it, so it must be set once the window is interactive; gotoPage is the only
        /// method here that assigns a page.
        /// </summary>
        private IWizardPage currentPage;
        /// <summary>
        /// Drag cursor built from the MouseHelp resource while mouse-info mode runs. When it is
        /// null, GiveFeedback falls back to the system drag cursors.
        /// </summary>
        private Cursor MouseHelpCursor = null;

        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once, whether it is reached from OnClosed, a
        /// direct call or the finalizer.
        /// </summary>
        private bool m_Disposed = false;
        /// <summary>
        /// Supplies the menu and logo for the first constructor; the second constructor leaves it
        /// unset.
        /// </summary>
        public IWizardMaster Master { get; }
        /// <summary>
        /// Set by ConfigControl_SelectionChanged to the newly added mode before the switch is
        /// checked for acceptance.
        /// </summary>
        public IWizardConfigMode ConfigMode { get; private set; }

        /// <summary>
        /// Makes a WinForms window (any Control) the owner of this wizard window.
        /// </summary>
        public void setOwner(object owner)
        {
            // Any other owner type is ignored. The interop helper links the Win32 owner handle, so
            // this window stays above the WinForms control's window.
            if (owner is System.Windows.Forms.Control control)
            {
                new System.Windows.Interop.WindowInteropHelper(this).Owner = control.Handle;
            }
        }

        /// <summary>
        /// Builds the page tree from Master's menu for work mode 0. It then marks the wizard as on
        /// its first page and navigates to the first selectable page.
        /// </summary>
        public Wizard(string title, IWizardMaster Master)
        {
            InitializeComponent();
            this.Title = title;
            this.Master = Master;
            NativeHelper.SetBitmapSource(this.Master.LogoFile, LogoIcon);
            // currentWorkMode starts at -1, so mode 0 always passes the early return and builds
            // the descendants here.
            SetConfiguration(0);
            ((IWizard)this).Root.isFirstPage = true;
            // getNext(null) finds no index (-1), so the search starts at the first descendant.
            gotoPage(((IWizard)this).getNext(null));
        }

        /// <summary>
        /// Uses ready-made components instead of building them from a master, so Master stays null
        /// on this path.
        /// </summary>
        public Wizard(string title, object LogoFile, object KeyBackgroundFile, List<IWizardComponent> components)
        {
            InitializeComponent();
            Title = title;

            NativeHelper.SetBitmapSource(LogoFile, LogoIcon);

            // The private setter disposes whatever list was held before adopting this one.
            Descendants = components;
            InitDescendants();

            // Root returns this window, so this sets this instance's own flag.
            Root.isFirstPage = true;
            finalInitialisation();
            gotoPage(getNext(null));
        }

        /// <summary>
        /// Per-instance id drawn from CompareUtils.GetLUID, used only to tell instances apart in
        /// the conditional ctor and dispose log messages.
        /// </summary>
        public int InstID = CompareUtils.GetLUID();

        [System.Diagnostics.Conditional("LOG_CTOR")]
        void LogCtor()
        {
            ErrorManager.Warning($"{GetType().Name}.{InstID} ctor({Master != null}) from : {Environment.StackTrace}");
        }

        [System.Diagnostics.Conditional("LOG_DISPOSE")]
        void LogDispose()
        {
            ErrorManager.Warning($"{GetType().Name}.{InstID} disposed from : {Environment.StackTrace}");
        }

        /// <summary>
        /// The wizard is the top of the component tree: it reports no ancestor and ignores
        /// assignments.
        /// </summary>
        public IWizardComponent Ancestor { get { return null; } set { } }
        public string KeyText { get { return Title; } }
        public bool askForSave { get; set; }
        /// <summary>
        /// Defaults to true; cancelButton_Click and a confirmed private close set it to false
        /// before the page is cancelled or the window closes.
        /// </summary>
        public bool saveAtCancel { get; set; } = true;
        public bool isAppDown { get; set; }
        public bool isClosing { get; set; }
        public bool allowCancelAtAskForSave { get; set; }
        public bool isFirstPage { get; set; }
        public bool fileChanged { get; set; }
        public string saveAsFilename { get; set; }
        public NavigationStatus Status { get; set; }
        /// <summary>
        /// Components reach shared flags such as isFirstPage and saveAtCancel through Root, which
        /// for the window is itself.
        /// </summary>
        public IWizard Root { get { return this; } }
        public Control KeyControl { get { return null; } }

        #region IWewizard
        /// <summary>
        /// Returns the first selectable page after Of in Descendants order. If a catalog is met
        /// first, its own getNext(this) answer is returned, even null, and the scan stops there.
        /// Example: with descendants [pageA, catalogB, pageC] and Of = pageA, the result comes from
        /// catalogB and pageC is not inspected.
        /// </summary>
        public IWizardPage getNext(IWizardComponent Of)
        {
            // IndexOf returns -1 for null or an unknown component; the increment then makes the
            // scan start at index 0.
            int at = Descendants.IndexOf(Of);
            at++;
            while (at < Descendants.Count)
            {
                // Pages whose Status is not Selectable are skipped; any other component type is
                // skipped too.
                if (Descendants[at] is IWizardCatalog)
                    return (Descendants[at] as IWizardCatalog).getNext(this);
                else if (Descendants[at] is IWizardPage && (Descendants[at] as IWizardPage).Status == NavigationStatus.Selectable)
                    return Descendants[at] as IWizardPage;
                at++;
            }
            return null;
        }

        /// <summary>
        /// Mirror of getNext that scans towards the start of the list. A catalog met on the way
        /// again answers for the whole scan.
        /// </summary>
        public IWizardPage getBack(IWizardComponent Of)
        {
            int at = Descendants.IndexOf(Of);
            // An unknown or null Of starts the scan after the last element. Example: with 3
            // descendants, at becomes 3, then 2 after the decrement, so the last one is checked
            // first.
            if (-1 == at)
                at = Descendants.Count;
            at--;
            while (at >= 0)
            {
                // Like in getNext, the catalog's answer ends the search even when it is null.
                if (Descendants[at] is IWizardCatalog)
                    return (Descendants[at] as IWizardCatalog).getBack(this);
                else if (Descendants[at] is IWizardPage && (Descendants[at] as IWizardPage).Status == NavigationStatus.Selectable)
                    return Descendants[at] as IWizardPage;
                at--;
            }
            return null;
        }
        public IWizardPage findPageOfControl(object sender)
        {
            // Asks each top-level component in order and returns the first non-null match. Every
            // descendant must implement IWizardNavigation, or the cast throws.
            foreach (IWizardComponent c in Descendants)
            {
                IWizardPage page = ((IWizardNavigation)c).findPageOfControl(sender);
                if (page != null)
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as findPageOfControl, keyed by page type;
        /// ConfigControl_SelectionChanged uses it to locate a buddy page.
        /// </summary>
        public IWizardPage findPageOfType(Type type)
        {
            foreach (IWizardComponent c in Descendants)
            {
                IWizardPage page = ((IWizardNavigation)c).findPageOfType(type);
                if (page != null)
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Copies the finish text and the finish and cancel permissions from the current page, then
        /// lets each component refresh its key control. currentPage must not be null here.
        /// </summary>
        public void updateKeyControl()
        {
            finishButton.Content = currentPage.FinalizeButtonText;
            finishButton.IsEnabled = currentPage.canFinalize;
            cancelButton.IsEnabled = currentPage.canCancel;
            foreach (IWizardComponent c in Descendants)
            {
                ((IWizardNavigation)c).updateKeyControl();
            }
        }

        /// <summary>
        /// Forwards the final setup step to each top-level component. Both constructors and
        /// SetConfiguration call it after InitDescendants has set the ancestors.
        /// </summary>
        public void finalInitialisation()
        {
            foreach (IWizardComponent c in Descendants)
            {
                c.finalInitialisation();
            }
        }

        /// <summary>
        /// Starts as an empty list, so Descendants is never null, even after being set to null.
        /// </summary>
        private List<IWizardComponent> _descendants = new List<IWizardComponent>();
        public List<IWizardComponent> Descendants
        {
            get
            {
                return _descendants;
            }

            private set
            {
                // The old items are copied before Clear, so each one can still be disposed after
                // the list is emptied.
                IWizardComponent[] obsolete = _descendants.ToArray();
                Descendants.Clear();
                foreach (IWizardComponent c in obsolete)
                    c.Dispose();
                // Assigning null only empties and disposes; the now empty old list stays in place.
                // Dispose relies on this.
                if (value != null)
                    _descendants = value;
            }
        }

        /// <summary>
        /// Press area around the mouse-down point on btnMouseInfo, reset to Empty on mouse-up.
        /// </summary>
        private Rect dragBoxFromMouseDown = Rect.Empty;

        /// <summary>
        /// Return-valued event. With several subscribers, only the last one's bool decides, because
        /// a multicast delegate returns its final call's result.
        /// </summary>
        public event QueryPageChangeEventHandler PageChanging;
        public event EventHandler MinimizeWizard;
        public event EventHandler ContextHelp;
        public event EventHandler SaveState;
        public event UndoRedoEventHandler UndoRedo;
        public event SelectionChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Carries the target page through the base NavigationEventArgs and adds the page being
        /// left as SourcePage.
        /// </summary>
        public class PageChangingEventArgs : WizardPage.NavigationEventArgs
        {
            public PageChangingEventArgs(IWizardPage from, IWizardPage to) : base(to)
            {
                SourcePage = from;
            }

            public virtual IWizardPage SourcePage { get; private set; }
        }

        public delegate bool QueryPageChangeEventHandler(object sender, PageChangingEventArgs e);
        
        public void RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands type, string description)
        {
            UndoRedo?.Invoke(this, new UndoRedoEventArgs(type, description));
        }
        public void RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands type, string description, int steps)
        {
            UndoRedo?.Invoke(this, new UndoRedoEventArgs(type, description, steps));
        }

        /// <summary>
        /// With no subscriber, every page change is allowed.
        /// </summary>
        protected bool QueryPageChanging(IWizardPage from, IWizardPage to)
        {
            if (PageChanging != null)
                return PageChanging(this, new PageChangingEventArgs(from, to));
            return true;
        }

        /// <summary>
        /// Virtual hook so a derived wizard can add its own veto before or instead of the event.
        /// </summary>
        public virtual bool OnPageChanging(IWizardPage from, IWizardPage to)
        {
            return QueryPageChanging(from, to);
        }
        public delegate bool CheckChangesHandler();

        public event CheckChangesHandler CheckChanges;

        /// <summary>
        /// Switches all four navigation buttons together. updateButtons or updateKeyControl later
        /// reset them from page state.
        /// </summary>
        internal void SetButtonsInvoked(bool enable)
        {
            nextButton.IsEnabled = enable;
            backButton.IsEnabled = enable;
            cancelButton.IsEnabled = enable;
            finishButton.IsEnabled = enable;
        }

        /// <summary>
        /// Remembers the last work mode built, so repeated calls with the same mode do not dispose
        /// and rebuild the pages.
        /// </summary>
        private int currentWorkMode = -1;
        public void SetConfiguration(int workMode)
        {
            if (currentWorkMode == workMode)
                return;
            currentWorkMode = workMode;
            // Top-level entries start at menu index 0 and level 0; the setter disposes the
            // previous components first.
            Descendants = getPages(Master, workMode, 0, 0);
            InitDescendants();
            finalInitialisation();
        }
        #endregion

        #region Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Default margins extend the glass frame. The bottom value is negative, unlike the
                // other three.
                NonClientRegionAPI.MARGINS margins = new NonClientRegionAPI.MARGINS(5, 5, 5, -5);

                try
                {
                    // Any failure reading the registry key or value is swallowed, and the default
                    // margins stay in effect.
                    var currentVersion = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false);
                    var productName = currentVersion.GetValue("ProductName");
                    // On product names starting with "Windows 10" or "Windows 8", the frame is not
                    // extended into the client area.
                    if (productName.ToString().StartsWith("Windows 10") || productName.ToString().StartsWith("Windows 8"))
                    {
                        margins = new NonClientRegionAPI.MARGINS(0, 0, 0, 0);
                    }
                }
                catch
                {
                }
                // A DllNotFoundException from here jumps to the fallback handler, which also skips
                // the styling and the Click hookup below.
                NonClientRegionAPI.ExtendFrameIntoClientArea(this, ref margins);

                contentBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                // Alpha 0xC8 is 200 of 255, so the content area stays partly transparent over the
                // extended frame.
                contentBorder.Background = new SolidColorBrush(Color.FromArgb(0xC8, 255, 255, 255));

                // The mouse-info Click handler is wired here, at load, and not in the constructor.
                btnMouseInfo.Click += new System.Windows.RoutedEventHandler(BtnMouseInfo_Click);
            }
            catch (DllNotFoundException)
            {
                // Fallback styling when the native frame call cannot load its library: an opaque
                // application main window background and a white header.
                Application.Current.MainWindow.Background = Brushes.WhiteSmoke;
                headerGrid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }            
        }

        /// <summary>
        /// Rebuilds the side stack from scratch, so it matches Descendants after every rebuild.
        /// </summary>
        public void InitDescendants()
        {
            KeyStack.Children.Clear();
            foreach (IWizardComponent page in Descendants)
            {
                page.Ancestor = this;
                // Each descendant must be a WizardComponent, or the as-cast yields null and its
                // KeyControl access throws.
                KeyStack.Children.Add((page as WizardComponent).KeyControl);
            }
        }

        /// <summary>
        /// Returns true when the key was consumed, and Window_KeyDown copies that into e.Handled.
        /// Example: Ctrl+Shift+Z opens the undo history menu; plain Ctrl+Z undoes one step.
        /// </summary>
        public bool HandleKeyDown(object sender, Key key)
        {
            bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            switch (key)
            {
                // Escape always goes to the current page's cancel, without the saveAtCancel reset
                // that the Cancel button does.
                case Key.Escape:
                    {
                        currentPage.OnCancel();
                        return true;
                    }
                // Without Ctrl, the key falls through to return false, so text input in pages
                // still gets Z and Y.
                case Key.Z:
                    if (ctrl)
                    {
                        if (shift)
                            OpenContextMenu(btnUndo);
                        else
                            UndoBtn_Click(null, null);
                        return true;
                    }
                    break;
                case Key.Y:
                    if (ctrl)
                    {
                        if (shift)
                            OpenContextMenu(btnRedo);
                        else
                            RedoBtn_Click(null, null);
                        return true;
                    }
                    break;
            }

            return false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleKeyDown(sender, e.Key);
        }

        private void OpenContextMenu(Button button)
        {
            // Opening is skipped when there is no menu or it has no entries, for example before
            // any undo history was supplied.
            if (button == null || button.ContextMenu == null || button.ContextMenu.Items.Count == 0)
                return;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }
        #region Header

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            MinimizeWizard?.Invoke(this, e);
        }

        private void RedoBtn_Click(object sender, RoutedEventArgs e)
        {
            // The wait state brackets the synchronous event call, so subscribers' undo work runs
            // while it is shown.
            AppHelpers.StartWait();
            RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.REDO, "Wizard btnRedo clicked");
            AppHelpers.EndWait();
        }

        private void UndoBtn_Click(object sender, RoutedEventArgs e)
        {
            AppHelpers.StartWait();
            RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.UNDO, "Wizard btnUndo clicked");
            AppHelpers.EndWait();
        }

        private void InfoBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextHelp?.Invoke(this, e);
        }

        /// <summary>
        /// Without a SaveState subscriber, the click neither changes fileChanged nor flushes the
        /// page.
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SaveState == null)
                return;
            // False marks a plain save; SaveAsBtn_Click sets it to true together with
            // saveAsFilename.
            fileChanged = false;
            // The current page is flushed through OnFlush before subscribers save.
            flushCurrentPage();
            SaveState?.Invoke(this, e);
        }

        private void SaveAsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SaveState == null)
                return;
            // The dialog is limited to the TISF extension taken from SMSFiles.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = Properties.Resources.SaveTISFFileDialog_Title;
            dialog.DefaultExt = SMSFiles.EXT_TISF;
            dialog.Filter = $"{Properties.Resources.str_tisfNameOfFiles} ({SMSFiles.EXT_TISF})|*{SMSFiles.EXT_TISF}";
            var result = dialog.ShowDialog();
            if (result == false)
                return; //Result == false!!! Cancel gedrückt
            // The chosen path is handed to SaveState subscribers through saveAsFilename.
            saveAsFilename = dialog.FileName;
            fileChanged = true;
            flushCurrentPage();
            SaveState?.Invoke(this, e);
        }
        
        /// <summary>
        /// Starts mouse-info mode. When the toggle is checked, the drag handlers are attached, and
        /// a synthetic mouse press then sets up the drag.
        /// </summary>
        private void BtnMouseInfo_Click(object sender, RoutedEventArgs e)
        {
            if (false == btnMouseInfo.IsEnabled)
                return;

            if (btnMouseInfo.IsChecked.Value)
            {
                BtnMouseInfo_toggleInfoMode(true);
                // Wichtig, damit der drag funktioniert
                var preview = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                preview.RoutedEvent = UIElement.PreviewMouseDownEvent;
                // The raised PreviewMouseDown reaches BtnMouseInfo_MouseDown, which was just
                // attached, so the drag box exists before the following mouse-up starts the drag.
                btnMouseInfo.RaiseEvent(preview);
            }

            e.Handled = true;
        }


        /// <summary>
        /// Shows the help cursor only while the drag allows Move and a cursor was loaded; otherwise
        /// it hands back to the system cursors.
        /// </summary>
        private void BtnMouseInfo_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Cursor cursor = null;

            if (MouseHelpCursor != null && (e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                cursor = MouseHelpCursor;
            }
            else
            {
                e.UseDefaultCursors = true;
            }
            // Cursor kann bislang nur uebers Override global geaendert werden
            // der Exist-Vergleich soll minimieren, dass der Cursor nicht immer nach 'Aus' geschaltet wird.

            if (false == object.Equals(Mouse.OverrideCursor, cursor))
            {
                // OverrideCursor applies across the application, which is why QueryContinueDrag
                // resets it to null when the drag ends.
                Mouse.OverrideCursor = cursor;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Releasing the mouse on the button starts a modal drag that carries the current page as
        /// its data object.
        /// </summary>
        private void BtnMouseInfo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            dragBoxFromMouseDown = Rect.Empty;
            setMouseHelpCursor();
            // DoDragDrop blocks until the drag ends, driven by QueryContinueDrag and GiveFeedback.
            DragDrop.DoDragDrop(btnMouseInfo, currentPage, DragDropEffects.All);
        }


        /// <summary>
        /// Keeps the drag alive only while no key or mouse button state is reported. Escape or any
        /// pressed mouse button or modifier cancels it and fully leaves mouse-info mode.
        /// </summary>
        private void BtnMouseInfo_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // KeyStates combines mouse buttons and Shift/Ctrl/Alt flags, so any nonzero value
            // triggers the cancel.
            if ((e.EscapePressed) || (0 != (int)e.KeyStates))
            {
                e.Action = DragAction.Cancel;
                btnMouseInfo.IsChecked = false;
                BtnMouseInfo_toggleInfoMode(false);
                Mouse.OverrideCursor = null;    // dadurch den Cursor wieder freigeben.
                if (null != MouseHelpCursor)
                    MouseHelpCursor.Dispose();

                MouseHelpCursor = null;
            }
            else
            {
                e.Action = DragAction.Continue;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Records a box around the press point, sized by the system minimum drag distances.
        /// </summary>
        private void BtnMouseInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (false == btnMouseInfo.IsEnabled)
                return;

            Size dragSize = new Size(SystemParameters.MinimumHorizontalDragDistance, SystemParameters.MinimumVerticalDragDistance);

            Point pointMouseDown = e.GetPosition(btnMouseInfo);
            // The box is centred on the press and twice the drag distance wide and high. Example:
            // press at (10,10) with 4x4 distances gives Rect(6, 6, 8, 8).
            dragBoxFromMouseDown = new Rect(pointMouseDown.X - dragSize.Width, pointMouseDown.Y - dragSize.Height, dragSize.Width * 2, dragSize.Height * 2);
            e.Handled = true;
        }

        /// <summary>
        /// Attaches or detaches the four drag handlers as a set. Each extra activation without a
        /// deactivation would add another copy of each handler.
        /// </summary>
        private void BtnMouseInfo_toggleInfoMode(bool activate)
        {
            if (activate == true)
            {
                btnMouseInfo.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseDown);
                btnMouseInfo.QueryContinueDrag += new System.Windows.QueryContinueDragEventHandler(BtnMouseInfo_QueryContinueDrag);
                btnMouseInfo.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseUp);
                btnMouseInfo.GiveFeedback += new System.Windows.GiveFeedbackEventHandler(BtnMouseInfo_GiveFeedback);
            }
            else
            {
                // Removing through a new delegate instance works because delegate equality
                // compares target and method.
                btnMouseInfo.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseDown);
                btnMouseInfo.QueryContinueDrag -= new System.Windows.QueryContinueDragEventHandler(BtnMouseInfo_QueryContinueDrag);
                btnMouseInfo.PreviewMouseUp -= new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseUp);
                btnMouseInfo.GiveFeedback -= new System.Windows.GiveFeedbackEventHandler(BtnMouseInfo_GiveFeedback);
            }
        }

        private void setMouseHelpCursor()
        {
            try
            {
                // The cursor is read from the MouseHelp resource bytes through a memory stream.
                MemoryStream stream = new MemoryStream(Properties.Resources.MouseHelp);
                MouseHelpCursor = new Cursor(stream);
            }
            catch
            {
                // A load failure leaves no custom cursor, and GiveFeedback then uses the default
                // drag cursors.
                MouseHelpCursor = null;
            }
        }

        /// <summary>
        /// Lets the user move the borderless window by pressing the left button on any area that
        /// routes here.
        /// </summary>
        private void wizard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion Header

        #region Footer
        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            currentPage.OnBack();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            currentPage.OnNext();
        }

        private void finishButton_Click(object sender, RoutedEventArgs e)
        {
            // On the first page, Finish behaves as Cancel.
            if (Root.isFirstPage)
            {
                currentPage.OnCancel();
                return;
            }
            currentPage.OnFinish();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before OnCancel, so the cancel path that follows sees that no save on cancel
            // is wanted.
            Root.saveAtCancel = false;
            currentPage.OnCancel();
        }
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveState?.Invoke(this, e);
        }
        #endregion Footer

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Closing the window disposes it, which also disposes all descendant components.
            Dispose();
        }
        #endregion Window

        /// <summary>
        /// Sets cancel to true when the user declines to close. Otherwise cancel is left as the
        /// caller passed it.
        /// </summary>
        public void ApplicationClosing(ref bool cancel)
        {
            if (confirmClose())
                return;
            cancel = true;
        }

        public void closePage(IWizardPage target)
        {
            if (target != null)
            {
                try
                {
                    // Exceptions from the page's leave logic are swallowed, so the expanders are
                    // still folded and the content is still cleared.
                    target.OnPageLeave();
                }
                catch { }
                // Collapses every catalog expander from the page's parent up to the top.
                foldExpander(target.Ancestor as IWizardCatalog);
            }
            contentGrid.Content = null;
        }

        public delegate void PageOpenedHandler(IWizardPage page);
        public event PageOpenedHandler PageOpened;
        /// <summary>
        /// Shows the page and its titles, expands its catalog chain, then enters it. An exception
        /// in OnPageEnter is swallowed and skips updateButtons.
        /// </summary>
        public void openPage(IWizardPage target)
        {
            contentGrid.Content = target;
            this.PageTitle.Content = target.Title;
            this.PageSubtitle.Content = target.Subtitle;
            expandExpander(target.Ancestor as IWizardCatalog);

            try
            {
                target.OnPageEnter();
                updateButtons();
            }
            catch { }
        }

        /// <summary>
        /// With a page already shown, the current page decides the jump through OnJump. If it
        /// refuses, the key controls are refreshed to undo any selection the user made.
        /// </summary>
        public bool requestPage(IWizardPage target)
        {
            if (currentPage != null)
            {
                // OnJump's result is returned as is, so a successful jump is left to the page's
                // own handling.
                bool isJump = currentPage.OnJump(target);
                if (false == isJump)
                    updateKeyControl();
                return isJump;
            }

            // falls die aktuelle Seite noch nicht initialisert wurde, wird dies nun gemacht
            if (target == null || !target.OnPageEntering())
            {
                return false;
            }

            // Only the first navigation, before any page is current, reaches gotoPage here, and
            // only after the target accepts OnPageEntering.
            return gotoPage(target);
        }

        public bool flushCurrentPage()
        {
            // With no current page there is nothing to flush, so it reports success.
            return currentPage?.OnFlush() ?? true;
        }

        /// <summary>
        /// The single path for changing pages: close the old page, store the new one, open it, then
        /// notify PageOpened. A null target or a PageChanging veto changes nothing and returns
        /// false.
        /// </summary>
        public bool gotoPage(IWizardPage target)
        {
            // currentPage may be null on the first call; closePage and subscribers receive null as
            // the source page then.
            if ((target != null) && OnPageChanging(currentPage, target))
            {
                closePage(currentPage);
                currentPage = target;
                openPage(currentPage);
                PageOpened?.Invoke(currentPage);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves the current page before closing. If the close is declined, the same page is
        /// opened again, so the wizard stays usable. Errors while leaving are swallowed, so closing
        /// still runs.
        /// </summary>
        public bool close(bool appDown, bool allowCancel, string wizardTitle = null, string message = null)
        {
            var backupCurrentPage = currentPage;
            isAppDown = appDown;
            try
            {
                if (currentPage != null)
                {
                    // On the first page, close goes through the page's cancel; on other pages it
                    // goes through the leave steps.
                    if (Root.isFirstPage)
                        currentPage.OnCancel();
                    else
                    {
                        currentPage.OnPageLeaving();
                        closePage(currentPage);
                    }
                }
            }
            catch { }

            // The optional title and message are passed on as caption and message prefixes for the
            // confirmation box.
            bool closeresult = close(allowCancel, wizardTitle, message);
            // currentPage still points at the page closePage left, so openPage shows it again.
            if (!closeresult && backupCurrentPage != null)
            {
                openPage(currentPage);
            }
            return closeresult;
        }

        /// <summary>
        /// Uses allowCancelAtAskForSave as the allowCancel setting.
        /// </summary>
        public bool close()
        {
            return close(allowCancelAtAskForSave, null, null);
        }

        /// <summary>
        /// Closes without asking when on the first page or when askForSave is false. Otherwise it
        /// closes only after confirmClose agrees, and then disables saving on cancel.
        /// </summary>
        private bool close(bool allowCancel, string captionPrefix = null, string messagePrefix = null)
        {
            if (isFirstPage || !askForSave)
            {
                this.Close();
                return true;
            }
            if (confirmClose(captionPrefix, messagePrefix))
            {
                Root.saveAtCancel = false;
                this.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true to allow closing. It asks the user only when not on the first page and a
        /// CheckChanges subscriber reports true; a missing subscriber counts as no changes.
        /// </summary>
        public bool confirmClose(string captionPrefix = null, string messagePrefix = null)
        {
            if (isFirstPage)
                return true;

            // With several CheckChanges subscribers, only the last one's result is used.
            if (CheckChanges?.Invoke() ?? false)
            {
                string message = string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + "\n";
                message += Properties.Resources.str_IW_MbCancelQuestion;

                string caption = string.IsNullOrEmpty(captionPrefix) ? "" : captionPrefix + " - ";
                caption += Properties.Resources.str_IW_MbCancelCaption;

                List<string> buttontxt = new List<string>();
                buttontxt.Add(Properties.Resources.str_IW_MbNo); buttontxt.Add(Properties.Resources.str_IW_MbYes);
                // The No text is added first and Yes second, so the returned index refers to that
                // order.
                int AugmentResult = MessageBox.Show(
                            Root,
                            message,
                            caption,
                            buttontxt,
                            MessageBoxImage.Question,
                            1);

                // A result of 1, the second button, refuses the close; any other result allows it.
                if (AugmentResult == 1)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Walks up the catalog chain from the given catalog and sets every Expander key control on
        /// the way. It stops at the first ancestor that is not a catalog, such as the wizard, whose
        /// Ancestor is null.
        /// </summary>
        private void setExpander(IWizardCatalog ancestor, bool expand)
        {
            while (ancestor != null)
            {
                Expander expander = ancestor.KeyControl as Expander;
                if (expander != null)
                    expander.IsExpanded = expand;
                ancestor = ancestor.Ancestor as IWizardCatalog;
            }
        }

        private void foldExpander(IWizardCatalog ancestor)
        {
            setExpander(ancestor, false);
        }

        private void expandExpander(IWizardCatalog ancestor)
        {
            setExpander(ancestor, true);
        }

        /// <summary>
        /// Visibility of the header buttons follows whether their events have subscribers. Enabled
        /// states come from the current page, which must not be null here.
        /// </summary>
        public void updateButtons()
        {
            btnInfo.Visibility = ContextHelp != null ? Visibility.Visible : Visibility.Hidden;
            btnRedo.Visibility = UndoRedo != null ? Visibility.Visible : Visibility.Hidden;
            btnUndo.Visibility = UndoRedo != null ? Visibility.Visible : Visibility.Hidden;
            btnMouseInfo.Visibility = (currentPage != null) && currentPage.hasMouseInfo ? Visibility.Visible : Visibility.Hidden;
            btnSave.Visibility = SaveState != null ? Visibility.Visible : Visibility.Hidden;
            btnSaveAs.Visibility = SaveState != null ? Visibility.Visible : Visibility.Hidden;

            // Back and Next are enabled only when the current page can find a neighbour in that
            // direction.
            backButton.IsEnabled = (currentPage.getBack(currentPage) != null);
            nextButton.IsEnabled = (currentPage.getNext(currentPage) != null);
            btnSave.IsEnabled = !isFirstPage;
            btnSaveAs.IsEnabled = !isFirstPage;

            updateKeyControl();

            // Clearing IsDefault keeps Enter in page controls from triggering a footer button.
            nextButton.IsDefault = false;
            finishButton.IsDefault = false;
            cancelButton.IsDefault = false;
            backButton.IsDefault = false;
        }

        public void updateUndoRedoButtons(int undoCount, int redoCount
            , string undoDescription, string redoDescription
            , ObservableList<string> undoDescriptionAll, ObservableList<string> redoDescriptionAll)
        {
            btnUndo.IsEnabled = (undoCount > 0);
            btnRedo.IsEnabled = (redoCount > 0);
            // Example: undoCount 3 with description "Delete" shows the tooltip "Undo #3 - Delete";
            // a null description leaves the text after the dash empty.
            btnUndo.ToolTip = $"Undo #{undoCount} - {(undoDescription != null ? undoDescription : String.Empty)}";
            btnRedo.ToolTip = $"Redo #{redoCount} - {(redoDescription != null ? redoDescription : String.Empty)}";
            cmUndo.ItemsSource = undoDescriptionAll;
            cmRedo.ItemsSource = redoDescriptionAll;
        }

        private void OnMenuItemClicked(object sender, RoutedEventArgs e)
        {
            // Each menu item's Tag must hold a boxed int, or the cast throws; a Tag of -1 does
            // nothing.
            int steps = (int)(e.OriginalSource as MenuItem).Tag;
            if (steps == -1) return;
            // The direction comes from which context menu raised the click: cmUndo means undo,
            // anything else redo.
            UndoRedoEventArgs.UndoRedoCommands command = (sender == cmUndo) ? UndoRedoEventArgs.UndoRedoCommands.UNDO_MULTIPLE : UndoRedoEventArgs.UndoRedoCommands.REDO_MULTIPLE;

            // One more than the Tag is sent as the step count. Example: Tag 2 sends 3 steps.
            RaiseUndoRedoEvent(command, "Wizard Button ContextMenu clicked", steps + 1);
        }


        public void SetConfigIconInstallation()
        {
            TemplateInstallation.Visibility = Visibility.Visible;
            TemplateMaintenance.Visibility = Visibility.Collapsed;
        }

        public void SetConfigIconMaintenance()
        {
            TemplateInstallation.Visibility = Visibility.Collapsed;
            TemplateMaintenance.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Code 0 shows the installation icon, 1 the maintenance icon, and any other code hides
        /// both; SelectConfigMode passes the selector index as the code.
        /// </summary>
        private void adjustConfigModeIcon(int configcode)
        {
            switch (configcode)
            {
                case 0:
                    SetConfigIconInstallation();
                    break;
                case 1:
                    SetConfigIconMaintenance();
                    break;
                default:
                    TemplateInstallation.Visibility = Visibility.Collapsed;
                    TemplateMaintenance.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Turns the flat menu into a tree. Entries with a null type open a catalog holding the
        /// deeper entries that follow; others become pages built with Master as constructor
        /// argument. Example: levels [A section 0, B page 1, C page 1, D page 0] give [Catalog A(B,
        /// C), D].
        /// </summary>
        public static List<IWizardComponent> getPages(IWizardMaster Master, int Mode, int at, int level)
        {
            List<MenuDscr> menu = Master.Menu(Mode);
            List<IWizardComponent> catalog = new List<IWizardComponent>();
            for (int i = at; i < menu.Count; i++)
            {
                MenuDscr dscr = menu[i];
                // An entry shallower than the requested level ends this nested call. In the
                // example, D at level 0 ends the level-1 call that collected B and C.
                if (dscr.Item3 < level)
                {
                    return catalog;
                }
                // Item3 is the nesting level; a section's children are gathered one level deeper,
                // starting at the next entry.
                if (null == (dscr.Item1))
                {
                    List<IWizardComponent> pages = getPages(Master, Mode, i + 1, dscr.Item3 + 1);
                    catalog.Add(new WizardCatalog(dscr.Item2, pages));
                    // Skips the entries the nested call consumed, that is every following entry
                    // deeper than this section, including those of nested sections.
                    while (i + 1 < menu.Count && menu[i + 1].Item3 > dscr.Item3)
                        i++;
                }
                else
                {
                    // Each page type needs a public constructor that accepts the master, or
                    // Activator throws.
                    IWizardComponent comp = (IWizardComponent)Activator.CreateInstance(dscr.Item1, Master);
                    catalog.Add(comp);
                }
            }
            return catalog;
        }

        /// <summary>
        /// Adds the menu as WinForms tool strip items and pairs each item with its click handler in
        /// Menu. Entries whose Item4 is false are skipped outright. It returns the index from which
        /// the caller's loop resumes after its own increment.
        /// </summary>
        public static int AddToolStrips(IWizardMaster Master, int Mode, List<Tuple<WinControls.ToolStripMenuItem, EventHandler>> Menu, WinControls.ToolStripMenuItem parent, Action<Type> action, int at, int level)
        {
            List<MenuDscr> menu = Master.Menu(Mode);
            for (int i = at; i < menu.Count; i++)
            {
                var dscr = menu[i];
                if (!dscr.Item4)    // addMenu == false
                    continue;

                // Returning i - 1 lets the caller's i++ land on this same shallower entry, so that
                // level processes it.
                if (dscr.Item3 < level)
                {
                    return i - 1;
                }
                var item = new WinControls.ToolStripMenuItem();
                // Untitled entries get a resource text formatted with their menu index.
                item.Text = dscr.Item2 ?? String.Format(Properties.Resources.str_ContextMenuItemText, i);

                Type type = null;
                // Only items with a parent are attached to a drop-down and get a type. Top-level
                // items are only recorded in Menu, and their click passes null.
                if (parent != null)
                {
                    parent.DropDownItems.Add(item);
                    if (null != (dscr.Item1))
                    {
                        type = dscr.Item1;
                    }
                    else if (i < menu.Count - 1)
                    {
                        // A section passes on the type of the entry right after it, so clicking a
                        // section opens its first child. When that entry is itself a section, the
                        // type is null.
                        type = menu[i + 1].Item1;
                    }
                }
                // The lambda captures this iteration's local type, so each item reports its own
                // value.
                EventHandler handler = (o, a) => action(type);
                item.Click += handler;

                Menu.Add(new Tuple<WinControls.ToolStripMenuItem, EventHandler>(item, handler));

                if (null == (dscr.Item1))
                {
                    // Children are added one level deeper, and the loop resumes after the index
                    // the nested call returns.
                    i = AddToolStrips(Master, Mode, Menu, item, action, i + 1, level + 1);
                }
            }
            // Reaching the end returns menu.Count, which also ends every enclosing loop.
            return menu.Count;
        }

        /// <summary>
        /// A new list on each read, holding only the selector items that implement
        /// IWizardConfigMode.
        /// </summary>
        public List<IWizardConfigMode> ConfigModes
        {
            get
            {
                List<IWizardConfigMode> configModes = new List<IWizardConfigMode>();
                foreach (object item in ConfigSelector.Items)
                {
                    IWizardConfigMode cM = item as IWizardConfigMode;
                    if (cM == null)
                        continue;
                    configModes.Add(cM);
                }
                return configModes;
            }
        }
        private int ConfigSelectorLastIndex = -1;
        /// <summary>
        /// Accepts a new configuration mode only when there was no previous one, or when the
        /// current page or its selectable buddy page agrees. A refused change puts the selector
        /// back on the last accepted index.
        /// </summary>
        private void ConfigControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections that do not add an IWizardConfigMode are ignored and change nothing.
            IWizardConfigMode configMode = 0 < e.AddedItems.Count ? e.AddedItems[0] as IWizardConfigMode : null;
            if (configMode == null)
                return;
            ConfigMode = configMode;

            IWizardConfigMode oldConfigMode = 0 < e.RemovedItems.Count ? e.RemovedItems[0] as IWizardConfigMode : null;
            // The first selection, with no mode removed, is accepted without asking any page.
            bool bActivateConfig = null == oldConfigMode;
            bActivateConfig |= null == ConfigMode;

            if (!bActivateConfig)
            {
                // The current page names the page type that belongs to the new mode. A null answer
                // leaves the switch refused.
                Type pageBuddyType = currentPage?.Buddy(configMode);
                if (pageBuddyType != null)
                {
                    // If the current page is its own buddy, no navigation is needed.
                    bActivateConfig = pageBuddyType == currentPage.GetType();
                    if (!bActivateConfig)
                    {
                        // Otherwise the buddy must exist, be Selectable, and accept navigation
                        // through requestPage.
                        IWizardPage buddyPage = findPageOfType(pageBuddyType);
                        bActivateConfig = buddyPage != null && buddyPage.Status == NavigationStatus.Selectable;
                        if (bActivateConfig)
                            bActivateConfig = requestPage(buddyPage);
                    }
                }
            }
            // The accepted index is remembered so a later refusal can return to it, and
            // ConfigurationChanged carries the original selection arguments.
            if (bActivateConfig)
            {
                ConfigSelectorLastIndex = ConfigSelector.SelectedIndex;

                updateKeyControl();

                if(ConfigurationChanged != null)
                    ConfigurationChanged(this, e);
                return;
            }
            // Marking the event handled stops the routed SelectionChanged from bubbling past this
            // handler.
            e.Handled = true;
            // Setting SelectedIndex raises SelectionChanged again, with the previous mode as the
            // added item.
            ConfigSelector.SelectedIndex = ConfigSelectorLastIndex;
            Keyboard.ClearFocus();
        }

        public void SelectConfigMode(Type modeType)
        {
            // Nothing happens when the selected item already has this exact type; derived types do
            // not match.
            if (ConfigSelector.SelectedItem?.GetType() == modeType)
                return;
            
            for (int i = 0; i < ConfigSelector.Items.Count; i++)
            {
                if (ConfigSelector.Items[i].GetType() == modeType)
                {
                    // When nothing was selected yet, this index becomes the fallback for a later
                    // refusal.
                    if (ConfigSelector.SelectedItem == null)
                        ConfigSelectorLastIndex = i;
                    ConfigSelector.SelectedIndex = i;
                    // The index is used as the icon code, so only the first two selector positions
                    // show an icon.
                    adjustConfigModeIcon(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Only modes that are TabItems can be added; others return false and the selector is left
        /// unchanged.
        /// </summary>
        public bool AddConfigMode(IWizardConfigMode configMode)
        {
            TabItem configModeItem = configMode as TabItem;
            // The first successful add shows the selector and hides ConfigSelectorBack.
            if (configModeItem == null)
                return false;
            configModeItem.Header = configMode.ConfigName;
            configModeItem.FontSize = 11;
            ConfigSelector.Items.Add(configModeItem);
            ConfigSelector.Visibility = Visibility.Visible;
            ConfigSelectorBack.Visibility = Visibility.Hidden;
            return true;
        }

        private void buttonKeyBorderVisible_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early while either named element is still null, that is, before the XAML has
            // assigned it.
            if (keyBorder == null || contentBorder == null)
                return;
            keyBorder.Visibility = Visibility.Visible;
            // With the key border visible, the content sits in column 1 only; when hidden, it
            // spans both columns from column 0.
            Grid.SetColumn(contentBorder, 1);
            Grid.SetColumnSpan(contentBorder, 1);
        }

        private void buttonKeyBorderVisible_Unchecked(object sender, RoutedEventArgs e)
        {
            if (keyBorder == null || contentBorder == null)
                return;
            keyBorder.Visibility = Visibility.Collapsed;
            Grid.SetColumn(contentBorder, 0);
            Grid.SetColumnSpan(contentBorder, 2);
        }

        #region IDisposable Support
        /// <summary>
        /// Runs the managed cleanup once and skips finalization, since nothing is left for the
        /// finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dies Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        private void Dispose(bool disposing)
        {
            // Repeated calls find the flag set and do nothing.
            if (!m_Disposed)
            {
                if (disposing)
                {
                    currentPage = null;
                    // Assigning null through the setter disposes every descendant component and
                    // leaves an empty list.
                    Descendants = null;
                    TemplateInstallation.Content = null;
                    TemplateMaintenance.Content = null;
                    contentGrid.Content = null;
                    // Detaches the mouse-info drag handlers, matching the set that
                    // BtnMouseInfo_toggleInfoMode attaches.
                    btnMouseInfo.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseDown);
                    btnMouseInfo.QueryContinueDrag -= new System.Windows.QueryContinueDragEventHandler(BtnMouseInfo_QueryContinueDrag);
                    btnMouseInfo.PreviewMouseUp -= new System.Windows.Input.MouseButtonEventHandler(BtnMouseInfo_MouseUp);
                    btnMouseInfo.GiveFeedback -= new System.Windows.GiveFeedbackEventHandler(BtnMouseInfo_GiveFeedback);
                }

                // Set on both paths, so the finalizer's call also blocks any later cleanup.
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Reached only when Dispose never ran; it only marks the instance disposed and touches no
        /// UI elements.
        /// </summary>
        ~Wizard()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie oben in Dispose(bool disposing) Bereinigungscode ein.
            Dispose(false);
        }
        #endregion
    }
}
