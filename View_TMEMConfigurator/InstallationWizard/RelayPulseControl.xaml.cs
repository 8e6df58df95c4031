/*
 * Code-behind for a relay pulse editor that shows one pulse settings object and lets the user
 * choose presence triggering, a single pulse or a pulse function, plus a normally-open toggle.
 * Setting RelaySettings copies its pulse settings into RelayPulseSettings; that change moves the
 * PropertyChanged subscription to the new object and refreshes every input, and later edits are
 * forwarded through CommitChange. Radio button clicks write the curve type back and re-run the
 * visibility rules, while isPulseFunctionEventHandlerEnabled keeps check changes made by code from
 * being treated as user choices. Each user change also raises the bubbling CtrlChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Settings;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.ComponentModel;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    /// <summary>
    /// Interaktionslogik für RelayPulseControl.xaml
    /// </summary>
    public partial class RelayPulseControl : UserControl
    {
        /// <summary>
        /// Metadata defaults are single instances shared by every control of this type until a
        /// value is set on it.
        /// </summary>
        public static readonly DependencyProperty RelaySettingsProperty = DependencyProperty.Register("RelaySettings", typeof(TISF.RelaysSettings), typeof(RelayPulseControl),
        new PropertyMetadata(new TISF.RelaysSettings(), OnRelaySettingsPropertyChanged));
        public static readonly DependencyProperty RelayPulseSettingsProperty = DependencyProperty.Register("RelayPulseSettings", typeof(RelayPulseSettings), typeof(RelayPulseControl),
                new PropertyMetadata(TriggerSettings.CreatePulseSettings(), OnRelayPulseSettingsPropertyChanged));

        /// <summary>
        /// Signature of the callback that receives each committed edit together with its comparison
        /// result and undo/redo text.
        /// </summary>
        public delegate void CommitChangeFkt(object s, TISF.CompareTISFResult change, string UndoRedoInfo);

        public RelayPulseControl()
        {
            this.InitializeComponent();
            // Gives this control its own settings object instead of the shared default; the
            // handlers are attached only afterwards, so any refresh this triggers neither raises
            // CtrlChanged nor writes a curve type.
            RelayPulseSettings = new RelayPulseSettings();

            // Checked and Unchecked share one handler, so both toggle directions update
            // IsNormallyOpen.
            btnType.Checked += btnType_Checked;
            btnType.Unchecked += btnType_Checked;

            rbtnPresenceTriggering.Checked += this.OnrbtnChecked;
            rbtnSinglePulse.Checked += this.OnrbtnChecked;
            rbtnPulseFunction.Checked += this.OnrbtnChecked;
        }

        public TISF.RelaysSettings RelaySettings
        {
            get { return (TISF.RelaysSettings)GetValue(RelaySettingsProperty); }
            set { SetValue(RelaySettingsProperty, value); }
        }
        public RelayPulseSettings RelayPulseSettings
        {
            get { return (RelayPulseSettings)GetValue(RelayPulseSettingsProperty); }
            set { SetValue(RelayPulseSettingsProperty, value); }
        }
        public CommitChangeFkt CommitChange { get; set; }

        /// <summary>
        /// False while code sets the radio buttons itself; OnrbtnChecked ignores check events
        /// during that time.
        /// </summary>
        private bool isPulseFunctionEventHandlerEnabled = true;

        // Create a custom routed event
        public static readonly RoutedEvent CtrlChangedEvent = EventManager.RegisterRoutedEvent(
            "CtrlChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RelayPulseControl));

        private void RaiseCtrlChangedEvent(object source)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(RelayPulseControl.CtrlChangedEvent);
            newEventArgs.Source = source;
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler CtrlChanged
        {
            add { AddHandler(RelayPulseControl.CtrlChangedEvent, value); }
            remove { RemoveHandler(RelayPulseControl.CtrlChangedEvent, value); }
        }


        private static void OnRelaySettingsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // A null RelaySettings leaves the current pulse settings and controls unchanged.
            if (e.NewValue == null) return;

            RelayPulseControl mControl = source as RelayPulseControl;
            if (mControl == null) return;

            // The assignment goes through the dependency property, so when the value differs from
            // the current one, OnRelayPulseSettingsPropertyChanged rebinds and refreshes the
            // controls.
            if (mControl.RelaySettings != null)
                mControl.RelayPulseSettings = mControl.RelaySettings.RelayPulseSettings;
        }

        private static void OnRelayPulseSettingsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayPulseControl mControl = source as RelayPulseControl;
            if (mControl == null) return;

            // Unhooking the old object first stops edits to settings that are no longer shown from
            // reaching CommitChange.
            RelayPulseSettings rps = e.OldValue as RelayPulseSettings;
            if (rps != null)
                rps.PropertyChanged -= mControl.RPS_PropertyChanged;
            rps = e.NewValue as RelayPulseSettings;
            if (rps!=null)
                rps.PropertyChanged += mControl.RPS_PropertyChanged;

            mControl.UpdatePulseSettingsControls();
        }

        void RPS_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change of the shown settings is committed with an empty comparison
            // result and no undo/redo text; nothing is committed while CommitChange is unset.
            if (this.CommitChange == null) return;
            this.CommitChange(sender, new TISF.CompareTISFResult(), string.Empty);
        }
        void btnType_Checked(object sender, RoutedEventArgs e)
        {
            // CtrlChanged is raised before IsNormallyOpen is written, even when RelaySettings is
            // null; this handler is not gated by the event flag, so changes of IsChecked made by
            // code also reach it.
            this.RaiseCtrlChangedEvent(sender);
            // Keine Invertierung mehr
            if (this.btnType.Equals(sender) && this.RelaySettings != null)
                this.RelaySettings.IsNormallyOpen = this.btnType.IsChecked.Value;
        }

        private void OnrbtnChecked(object sender, RoutedEventArgs e)
        {
            if (!isPulseFunctionEventHandlerEnabled)
                return;
            this.RaiseCtrlChangedEvent(sender);

            try
            {
                // A pulse function needs RelaySettings; without it the choice is reverted to
                // presence triggering, which re-enters this handler while the flag is still set
                // and applies that choice instead.
                if (this.rbtnPulseFunction.Equals(sender) && this.RelaySettings == null)
                { this.rbtnPresenceTriggering.IsChecked = true; return; }

                // The flag is cleared before any change, so radio buttons switched by the steps
                // below are ignored; the finally block sets it back, even after the early returns.
                this.isPulseFunctionEventHandlerEnabled = false;
                if (!this.IsInitialized) return;

                if (this.rbtnPresenceTriggering.Equals(sender))
                {
                    RelayPulseSettings.PulseCurveType = RelayPulseSettings.PulseCurveTypes.HoldingPulse;
                }
                else if (this.rbtnSinglePulse.Equals(sender))
                {
                    RelayPulseSettings.PulseCurveType = RelayPulseSettings.PulseCurveTypes.SinglePulse;
                }
                else
                {
                    // For the pulse function button, MultiPulse is chosen while RelaySettings is
                    // set and HoldingPulse otherwise.
                    RelayPulseSettings.PulseCurveType = (this.RelaySettings != null) ? RelayPulseSettings.PulseCurveTypes.MultiPulse :
                                                                   RelayPulseSettings.PulseCurveTypes.HoldingPulse;

                }
                this.UpdatePulseParControls();
            }
            catch { }
            finally
            {
                this.isPulseFunctionEventHandlerEnabled = true;
            }
        }

        public void UpdatePulseSettingsControls()
        {
            try
            {
                // Disables the radio handler so that the checks set below only mirror the stored
                // curve type, without writing it back or raising CtrlChanged.
                this.isPulseFunctionEventHandlerEnabled = false;

                // The numeric inputs are bound to the current settings object and are also given
                // its current values directly.
                this.nud2ndPulseDelay.DataContext = RelayPulseSettings;
                this.nudDelay.DataContext = RelayPulseSettings;
                this.nudExtension.DataContext = RelayPulseSettings;
                this.nudPulsePeriod.DataContext = RelayPulseSettings;
                this.nudPulseDuration.DataContext = RelayPulseSettings;

                this.nud2ndPulseDelay.ValueFloat = RelayPulseSettings.PulseDelay;
                this.nudDelay.ValueFloat = RelayPulseSettings.Delay;
                this.nudExtension.ValueFloat = RelayPulseSettings.Extension;
                this.nudPulseDuration.ValueFloat = RelayPulseSettings.PulseDuration;
                this.nudPulsePeriod.ValueFloat = RelayPulseSettings.PulsePeriod;

                switch (RelayPulseSettings.PulseCurveType)
                {
                    case RelayPulseSettings.PulseCurveTypes.SinglePulse:
                        rbtnSinglePulse.IsChecked = true;
                        break;
                    case RelayPulseSettings.PulseCurveTypes.HoldingPulse:
                        rbtnPresenceTriggering.IsChecked = true;
                        break;
                    case RelayPulseSettings.PulseCurveTypes.MultiPulse:
                        // MultiPulse without RelaySettings is shown as presence triggering,
                        // matching the rule in OnrbtnChecked; the stored curve type stays
                        // MultiPulse.
                        if (this.RelaySettings != null) rbtnPulseFunction.IsChecked = true;
                        else rbtnPresenceTriggering.IsChecked = true;
                        break;
                }
                this.UpdatePulseParControls();
                // Normally open is assumed when there are no relay settings.
                this.btnType.IsChecked = this.RelaySettings?.IsNormallyOpen ?? true;
            }
            catch { }
            finally
            {
                this.isPulseFunctionEventHandlerEnabled = true;
            }
        }

        private void UpdatePulseParControls()
        {
            // The relay type toggle and the pulse function option exist only with RelaySettings;
            // the delay input is always shown.
            this.btnType.Visibility = this.RelaySettings == null ? Visibility.Collapsed : Visibility.Visible;
            this.rbtnPulseFunction.Visibility = this.RelaySettings == null ? Visibility.Collapsed : Visibility.Visible;
            this.nudDelay.Visibility = Visibility.Visible;
            this.nudDelayLabel.Visibility = Visibility.Visible;
            // Visible inputs per mode: single pulse shows the duration; pulse function shows the
            // duration, period, second pulse delay and extension; presence triggering shows the
            // extension only. With no button checked, the pulse inputs keep their previous
            // visibility.
            if (this.rbtnSinglePulse.IsChecked.Value)
            {
                this.nudPulseDuration.Visibility = Visibility.Visible;
                this.nudPulsePeriod.Visibility = Visibility.Collapsed;
                this.nud2ndPulseDelay.Visibility = Visibility.Collapsed;
                this.nudExtension.Visibility = Visibility.Collapsed;

                this.nudPulseDurationLabel.Visibility = Visibility.Visible;
                this.nudPulsePeriodLabel.Visibility = Visibility.Collapsed;
                this.nud2ndPulseDelayLabel.Visibility = Visibility.Collapsed;
                this.nudExtensionLabel.Visibility = Visibility.Collapsed;

                return;
            }
            else if (this.rbtnPulseFunction.IsChecked.Value)
            {
                this.nudPulseDuration.Visibility = Visibility.Visible;
                this.nudPulsePeriod.Visibility = Visibility.Visible;
                this.nud2ndPulseDelay.Visibility = Visibility.Visible;
                this.nudExtension.Visibility = Visibility.Visible;

                this.nudPulseDurationLabel.Visibility = Visibility.Visible;
                this.nudPulsePeriodLabel.Visibility = Visibility.Visible;
                this.nud2ndPulseDelayLabel.Visibility = Visibility.Visible;
                this.nudExtensionLabel.Visibility = Visibility.Visible;
                return;
            }
            else if (this.rbtnPresenceTriggering.IsChecked.Value)
            {
                this.nudPulseDuration.Visibility = Visibility.Collapsed;
                this.nudPulsePeriod.Visibility = Visibility.Collapsed;
                this.nud2ndPulseDelay.Visibility = Visibility.Collapsed;
                this.nudExtension.Visibility = Visibility.Visible;

                this.nudPulseDurationLabel.Visibility = Visibility.Collapsed;
                this.nudPulsePeriodLabel.Visibility = Visibility.Collapsed;
                this.nud2ndPulseDelayLabel.Visibility = Visibility.Collapsed;
                this.nudExtensionLabel.Visibility = Visibility.Visible;
            }



        }
    }



}
