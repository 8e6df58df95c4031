/*
 * User control for one row of the timing editor, holding a single CANTiming and the index of its
 * channel. Its constructor builds the list of predefined timing choices for the row, pairing enum
 * values with display text. Only some members of the PredefinedTimings enum are given a display
 * text and added to that list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using SmartFrame.App.Module.HW.CAN;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    // The obsolete CANTiming of SmartFrame.Modules.HW.CAN would be found first otherwise.
    using CANTiming = SmartFrame.App.Module.HW.CAN.CANTiming;

    /// <summary>
    /// Interaction logic for TimingEditorRow.xaml
    /// </summary>
    public partial class TimingEditorRow : UserControl
    {
        /// <summary>
        /// Defaults to null until the hosting view sets or binds the timing for this row.
        /// </summary>
        public static readonly DependencyProperty TimingProperty =
            DependencyProperty.Register(nameof(Timing), typeof(CANTiming),
                typeof(TimingEditorRow), new PropertyMetadata(default(CANTiming)));

        public static readonly DependencyProperty PredefinedTimingsProperty =
            DependencyProperty.Register(nameof(PredefinedTimings), 
                typeof(ObservableList<KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>>),
                typeof(TimingEditorRow), new PropertyMetadata(default(ObservableList<KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>>)));

        /// <summary>
        /// Defaults to 0 when no index is supplied.
        /// </summary>
        public static readonly DependencyProperty ChannelIndexProperty =
            DependencyProperty.Register(nameof(ChannelIndex), typeof(int),
                typeof(TimingEditorRow), new PropertyMetadata(default(int)));

        public CANTiming Timing
        {
            get { return (CANTiming)GetValue(TimingProperty); }
            set { SetValue(TimingProperty, value); }
        }

        public int ChannelIndex
        {
            get { return (int)GetValue(ChannelIndexProperty); }
            set { SetValue(ChannelIndexProperty, value); }
        }

        public ObservableList<KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>> PredefinedTimings
        {
            get { return (ObservableList<KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>>)GetValue(PredefinedTimingsProperty); }
            set { SetValue(PredefinedTimingsProperty, value); }
        }

        public TimingEditorRow()
        {
            InitializeComponent();

            // A new list is created for each row, so rows never share the same list of choices.
            PredefinedTimings = new ObservableList<KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>>();

            // Goes through every enum member in the order Enum.GetValues returns them, but only
            // three members get an entry. Any other member reaches continue and is left out, so a
            // new enum member shows up here only if a branch is added for it.
            foreach (SmartFrame.App.Module.HW.CAN.PredefinedTimings pt in Enum.GetValues(typeof(SmartFrame.App.Module.HW.CAN.PredefinedTimings)))
            {
                string str = string.Empty;

                // PT_1M_70P shows its own enum name as text, while the two baud members get fixed
                // descriptive labels.
                if (pt == SmartFrame.App.Module.HW.CAN.PredefinedTimings.PT_1M_70P)
                    str = SmartFrame.App.Module.HW.CAN.PredefinedTimings.PT_1M_70P.ToString();
                else if (pt == SmartFrame.App.Module.HW.CAN.PredefinedTimings.Baud500k)
                    str = "baud500k only";
                else if (pt == SmartFrame.App.Module.HW.CAN.PredefinedTimings.Baud500kFD2M)
                    str = "baud500k + FD 2m";
                else
                    continue;

                // The key keeps the enum value for the selection, and the value holds the text
                // shown to the user.
                PredefinedTimings.Add(new KeyValuePair<SmartFrame.App.Module.HW.CAN.PredefinedTimings, string>(pt, str));
            }
        }
    }
}
