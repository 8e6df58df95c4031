/*
 * Shows the wizard context's coverage issues as a checkable list and mirrors every unchecked row
 * as a marker in a 3D graphic proxy. The first row is a master row with ID -1, and its check state
 * is copied to all rows; rows from index 1 get their list index as ID and are registered with the
 * proxy. Checking a row removes its marker and unchecking adds it back. Clicking a marker either
 * selects the matching row or checks it. OnPageEnter hooks the proxy into the control's HMI list
 * and OnPageLeave undoes this, and moving on requires every row from index 1 to be checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.WPF.Controls;
using static SmartFrame.Modules.View.TMEMConfigurator.ControlProxies.CoverageIssuesProxy;

using EL = System.Collections.Generic.Dictionary<object, System.Collections.Generic.List<SmartFrame.Modules.View.TMEMConfigurator.ControlProxies.AOIElement>>;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class MountingIssuesItemSource : Basic.INotifyPropertyChangedImpl 
    {
        /// <summary>
        /// All keys start at -1 and stay there when the constructor used does not supply that link;
        /// e.g. the sensor-only constructor leaves SecSensorKey, TriggerKey, StatisticsKey and
        /// ZoneKey at -1.
        /// </summary>
        public int SensorKey { get; set; } = -1;        
        public int SecSensorKey { get; set; } = -1;
        public int TriggerKey { get; set; } = -1;
        public int StatisticsKey { get; set; } = -1;
        public int ZoneKey { get; set; } = -1;

        public MountingIssuesItemSource(string text) 
        {
            Text = text;
        }

        public MountingIssuesItemSource(string text, TISF.SensorSettings s) :
            this(text)
        {
            SensorKey = s.Key;
        }

        public MountingIssuesItemSource(string text, TISF.SensorSettings s, TISF.SensorSettings s2) :
            this(text)
        {
            SensorKey = s.Key;
            SecSensorKey = s2.Key;
        }

        /// <summary>
        /// For triggers and statistics the sensor and zone come from the settings' own Sensor and
        /// MeasLine fields rather than from a SensorSettings key.
        /// </summary>
        public MountingIssuesItemSource(string text, TISF.TriggerSettings ts) :
            this(text)
        {
            SensorKey = ts.Sensor;
            TriggerKey = ts.Key;
            ZoneKey = ts.MeasLine;
        }

        public MountingIssuesItemSource(string text, TISF.StatisticsSettings s) :
            this(text)
        {
            SensorKey = s.Sensor;
            StatisticsKey = s.Key;
            ZoneKey = s.MeasLine;
        }

        public MountingIssuesItemSource(string text, TISF.ZoneSettings zs, TISF.SensorSettings s) :
            this(text)
        {
            SensorKey = s.Key;
            ZoneKey = zs.Key;
        }

        /// <summary>
        /// Assigned by the page's PrepareCoverageList: -1 for the first list entry and the list
        /// index for every other entry; Status and the page's handlers read it.
        /// </summary>
        public int ID { get; set; }
        public bool Crucial { get; set; }

        private bool m_checked;
        public bool IsChecked {
            get { return m_checked; }
            set {
                // Returning early on an equal value means setting the same state again raises no
                // PropertyChanged events.
                if (m_checked == value)
                    return;
                m_checked = value;
                NotifyPropertyChanged(nameof(IsChecked));
                // Status is computed from IsChecked, so bindings to it must be told to refresh as
                // well.
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public string Text { get; set; }
        public string Description { get; set; }
        public bool AOI { get; set; }
        public Dictionary<object, List<AOIElement>> AOIElementsList { get; set; }

        /// <summary>
        /// Packs the row state into one number: -1 for the master row (ID &lt; 0), 0 or 1 for a
        /// non-crucial row unchecked or checked, and 2 or 3 for a crucial row; e.g. a crucial
        /// checked row with ID 4 gives 3.
        /// </summary>
        public int Status {
            get {
                if (ID < 0) 
                    return -1;
                if (Crucial)
                    return IsChecked ? 3 : 2;
                else
                    return IsChecked ? 1 : 0;
            }
        }
    }

    /// <summary>
    /// Interaction logic for IWConfirmation.xaml
    /// </summary>
    public partial class IWConfirmation : WizardPage
    {
        /// <summary>
        /// Overridden by the derived pages; when true, getNext returns null after marking coverage
        /// checked instead of the base class's next page.
        /// </summary>
        protected virtual bool isToolWizard => false;
        private MDXTMEMControl TMEMControl;
        private View_TMEMConfigurator Master;
        private CoverageIssuesProxy GraphicCtrl;

        /// <summary>
        /// The list is bound to the shared context list, and item and selection changes are hooked
        /// here for the page's whole lifetime; the proxy's Execute event is only attached while the
        /// page is entered.
        /// </summary>
        public IWConfirmation(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();
            KeyText = Properties.Resources.str_IWCoverage_KeyText;
            Title = Properties.Resources.str_IWCoverage_Title;
            Subtitle = Properties.Resources.str_IWCoverage_Subtitle;
            
            myListView.ItemsSource = Master.contextOfWizard.CoverageIssues;

            GraphicCtrl = new CoverageIssuesProxy(Master.form.MDXControl);
            Master.contextOfWizard.CoverageIssues.PropertyChanged += CoverageIssues_PropertyChanged;
            myListView.SelectionChanged += List_SelectionChanged;
            
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_COVERAGE;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;
        }

        /// <summary>
        /// An enabled page whose context has no coverage issues counts as Completed, since there is
        /// nothing to confirm; a null context falls through to the base status.
        /// </summary>
        public override NavigationStatus Status {
            get {
                if (base.Status == NavigationStatus.Enabled && 
                    Master.contextOfWizard != null &&
                    Master.contextOfWizard.CoverageIssues.Count == 0)
                {
                    return NavigationStatus.Completed;
                }
                return base.Status;
            }
        }

        /// <summary>
        /// Detaches every handler attached in the constructor or OnPageEnter, null-checking each
        /// owner, and drops the references to the master and control before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (ShowHelp != null) {
                ShowHelp.ActionHook -= ShowHelp_ActionHook;
                ShowHelp.ErrorHook -= ShowHelp_ErrorHook;
                ShowHelp = null;
            }
            if (GraphicCtrl != null) {
                GraphicCtrl.Execute -= Ctrl_Execute;
                GraphicCtrl.Dispose();
            }
            if (Master?.contextOfWizard?.CoverageIssues != null) {
                Master.contextOfWizard.CoverageIssues.PropertyChanged -= CoverageIssues_PropertyChanged;
            }
            if (myListView != null) {
                myListView.SelectionChanged -= List_SelectionChanged;
            }
            TMEMControl = null;
            Master = null;
            base.Dispose();
        }

        public override void OnPageEnter() 
        {
            base.OnPageEnter();
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp 
                ? Visibility.Visible : Visibility.Collapsed;
            (Root as Wizard).ContextHelp += OnContextHelp;
            // The proxy must be in the control's HMI list to be drawn; OnPageLeave removes it
            // again.
            Master.form.MDXControl.HMIControls.Add(GraphicCtrl);
            GraphicCtrl.Execute += Ctrl_Execute;
            if (Parent != null && Parent is System.Windows.Controls.ScrollViewer)
            {
                (Parent as System.Windows.Controls.ScrollViewer).VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
            }

            // The graphic is made visible and its DX3D part initialised only when the list has
            // entries; CoverageIssues_PropertyChanged ignores changes while it stays hidden.
            if (PrepareCoverageList()) 
            {
                GraphicCtrl.Visible = true;
                GraphicCtrl.Active = true;
                GraphicCtrl.initDX3D( TMEMControl );
            }
        }

        /// <summary>
        /// Reverses OnPageEnter: detaches the click handler, releases DX3D, removes the proxy from
        /// the HMI list and clears its issues.
        /// </summary>
        public override void OnPageLeave()
        {
            GraphicCtrl.Execute -= Ctrl_Execute;
            GraphicCtrl.deInitDX3D( TMEMControl );
            Master.form.MDXControl.HMIControls.Remove(GraphicCtrl);
            GraphicCtrl.Reset();
            (Root as Wizard).ContextHelp -= OnContextHelp;
            base.OnPageLeave();
        }

        /// <summary>
        /// For this page, any unchecked row from index 1 returns null and blocks navigation; the
        /// master row at index 0 is not counted. E.g. with rows 0..3 and row 2 unchecked, the
        /// result is null. Calls for another component skip this check, and MarkCoverageChecked
        /// runs before isToolWizard chooses the result.
        /// </summary>
        public override IWizardPage getNext(IWizardComponent Of)
        {
            if (Of == this) 
            {
                int count = Master.contextOfWizard.CoverageIssues.Count;
                for (int i = 1; i < count; i++) 
                    if (!Master.contextOfWizard.CoverageIssues[i].IsChecked) 
                        return null;
            }
            Master.settings.TISF.MarkCoverageChecked();
            return isToolWizard ? null : base.getNext(Of);
        }

        private void Ctrl_Execute(object sender, MouseEventArgs e)
        {
            if (e is CoverageIssuesProxy.Data cData)
            {
                // Key 0 is excluded, so a graphic click can never target the master row.
                if (0 < cData.key && cData.key < myListView.Items.Count) 
                {
                    if (cData.action == CoverageIssuesProxy.Action.Reset) 
                    {
                        // Checking the row raises the item change that removes its marker; the
                        // refresh updates the list display.
                        Master.contextOfWizard.CoverageIssues[cData.key].IsChecked = true;
                        myListView.Items.Refresh();
                    }
                    else if (cData.action == CoverageIssuesProxy.Action.Select)
                        myListView.SelectedIndex = cData.key;
                }
            }
        }

        /// <summary>
        /// For the master row (ID &lt; 0), its state is copied to every row. For other rows,
        /// unchecking adds the marker and checking deletes it. The wizard buttons are updated
        /// afterwards because Status and getNext depend on these check states.
        /// </summary>
        private void CoverageIssues_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is MountingIssuesItemSource mi) 
            {
                if (!GraphicCtrl.Visible)
                    return;
                bool check = mi.IsChecked;

                if (mi.ID < 0)
                {
                    foreach (MountingIssuesItemSource covIssue in Master.contextOfWizard.CoverageIssues)
                        covIssue.IsChecked = check;
                    myListView.Items.Refresh();
                }
                else if (!check)
                    GraphicCtrl.AddIssue(mi.ID, mi);
                else
                    GraphicCtrl.DelIssue(mi.ID);
                (Root as Wizard).updateButtons();
            }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // Widens the second column to the text's desired width, capped at 480, and only ever
            // grows it unless it is on auto (NaN). E.g. text 600 wide and column 300 gives 480; a
            // column already at 500 is left unchanged.
            if (myListView.View is System.Windows.Controls.GridView gw &&
                gw.Columns.Count >= 2) 
            {
                System.Windows.Controls.TextBlock tb = (System.Windows.Controls.TextBlock)sender;
                tb.Measure(new System.Windows.Size(double.MaxValue, double.MaxValue));
                double requiredSpace = Math.Min( tb.DesiredSize.Width, 480);
                var cols = gw.Columns;
                if (requiredSpace > cols[1].Width || double.IsNaN(cols[1].Width))
                    cols[1].Width = requiredSpace;
                // Clears the margin of the presenter around the text block.
                if (System.Windows.Media.VisualTreeHelper.GetParent(tb) is System.Windows.Controls.ContentPresenter cp) 
                {
                    cp.Margin = new Thickness(0);
                }
            }
        }

        private void List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // No selection (-1) and the master row (0) both map to -1, which clears the proxy's
            // selection and the description; row 3 maps to 3, the same value PrepareCoverageList
            // used as that row's ID.
            int i = (myListView.SelectedIndex <= 0) ? -1 : myListView.SelectedIndex;
            GraphicCtrl.SelectedIssue = i;
            DescriptionLine.DataContext = ( (0 <= i) && (i < Master.contextOfWizard.CoverageIssues.Count)) ?
                Master.contextOfWizard.CoverageIssues[i] : null;
            // Forces the 3D control to redraw with the new selection.
            Master.form.MDXControl.Invalidate();
        }

        /// <summary>
        /// Reruns the coverage check, then rebuilds the list; when no issues remain, the page
        /// advances on its own.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            Master.CheckCoverage();
            if (!PrepareCoverageList()) 
            {
                OnNext();
            }
        }

        /// <summary>
        /// Clears the proxy, then numbers the rows and registers every row from index 1 as an issue
        /// whatever its IsChecked value. E.g. 4 entries give IDs -1, 1, 2, 3 and three markers.
        /// Returns false for an empty list.
        /// </summary>
        private bool PrepareCoverageList() 
        {
            GraphicCtrl.Reset();
            if (Master.contextOfWizard.CoverageIssues.Count == 0) 
            {
                return false;
            }
            Master.contextOfWizard.CoverageIssues[0].ID = -1;
            for (int i = 1; i < Master.contextOfWizard.CoverageIssues.Count; i++) 
            {
                MountingIssuesItemSource mi = Master.contextOfWizard.CoverageIssues[i];
                mi.ID = i;
                GraphicCtrl.AddIssue(i, mi);
            }
            return true;
        }

        private void OnContextHelp(object sender, EventArgs e)
        {
            // Any exception from showing help is swallowed.
            try {
                ShowHelp.DoShowHelp();
            } catch {}
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // ShowWizardHelp is the inverse of the never-show-again box and is read by OnPageEnter
            // to decide whether the help control is visible.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        /// <summary>
        /// Clears Topmost on the wizard window when the help control runs its action.
        /// </summary>
        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (Root as Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, ErrorEventArgs e)
        {
            // A missing file is reported through the resource message with the file name filled
            // in; any other exception uses its own message, and both go to the ErrorManager.
            string errMsg = e.GetException() is FileNotFoundException fnfe ? 
                string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, fnfe.FileName)
                : e.GetException().Message;
            ErrorManager.Instance.HandleError(errMsg);
        }
    }
}
