/*
 * Button that steps through a list of state labels on each click, storing the position as a
 * nullable index in the State dependency property and showing the matching label as Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for MultistateButton.xaml
    /// </summary>
    public partial class MultistateButton : Button
    {
        private static IList<string> g_definedStates { get; set; } = new List<string> {"Yes", "No"};
        /// <summary>
        /// Each instance gets its own copy of the defaults, so editing one button's list leaves the
        /// others unchanged.
        /// </summary>
        private IList<string> _definedStates = new List<string>(g_definedStates);

        public IList<string> DefinedStates {
            get { return _definedStates; }
            set {
                _definedStates = value;
                // Reassigning State rewrites Content from the new list.
                State = State; // Update button representation
            }
        }

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(int?), typeof(MultistateButton), new PropertyMetadata(null));

        public MultistateButton()
        {
            InitializeComponent();
            Click += (s, e) => ToggleState();
        }

        private void ToggleState()
        {
            // Null moves to index 1 and the end wraps to 0. With the two default labels, null goes
            // to 1 ("No"), and 1 becomes 2, which wraps to 0 ("Yes").
            int? next = State.HasValue ? State + 1 : 1;
            if (next >= DefinedStates.Count)
                next = 0;
            State = next;
        }

        public int? State {
            get { return (int?)GetValue(StateProperty); }
            set {
                // Null shows the first label but keeps State null. Other values are reduced modulo
                // the label count, so 5 with two labels stores 1.
                if (value == null) {
                    Content = DefinedStates[0];
                    SetValue(StateProperty, null);
                } else {
                    Content = DefinedStates[value.Value % DefinedStates.Count];
                    SetValue(StateProperty, value.Value % DefinedStates.Count);
                }
            }
        }
    }
}
