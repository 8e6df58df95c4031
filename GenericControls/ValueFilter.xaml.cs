/*
 * A user control for filtering one named value. The user picks a comparison operator from a combo
 * box, and the second bound box (tbMax) is switched on or off to match that operator. The named
 * constructor fills the operator list and sets the caption. After that, each change of selection
 * updates tbMax and the "==" label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour ValueFilter.xaml
    /// </summary>
    [Serializable]
    public partial class ValueFilter : UserControl
    {
        /// <summary>
        /// Set only by the named constructor, so it stays null when the parameterless constructor
        /// is used.
        /// </summary>
        public string ValueName { get; private set; }

        /// <summary>
        /// Does not call InitOperator, so the operator combo box stays empty on an instance built
        /// this way.
        /// </summary>
        public ValueFilter()
        {
            InitializeComponent();
        }

        public ValueFilter(string name)
        {
            InitializeComponent();
            // Setting SelectedIndex to 0 in InitOperator fires cBOperator_SelectionChanged, so
            // tbMax is already enabled for "in" before the caption is set.
            InitOperator();
            this.ckbName.Content = ValueName = name;
            this.lblEqual.Content = "";
        }

        void InitOperator()
        {
            this.cBOperator.Items.Add("in");
            this.cBOperator.Items.Add("out");
            this.cBOperator.Items.Add(">");
            this.cBOperator.Items.Add(">=");
            this.cBOperator.Items.Add("<");
            this.cBOperator.Items.Add("<=");
            this.cBOperator.Items.Add("!=");
            this.cBOperator.Items.Add("==");
            this.cBOperator.Items.Add("&");
            this.cBOperator.Items.Add("|");
            this.cBOperator.Items.Add("^");
            this.cBOperator.SelectedIndex = 0;
        }

        /// <summary>
        /// "in" and "out" keep tbMax enabled, and the six comparisons disable it. The bitwise
        /// "&amp;", "|" and "^" enable it and put "==" in lblEqual. Any other item leaves the state
        /// as it is.
        /// </summary>
        private void cBOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cBOperator.SelectedItem == null)
                return;

            // Cleared first so that an "==" left by a bitwise operator goes away when the user
            // switches to another operator.
            this.lblEqual.Content = "";
            switch (this.cBOperator.SelectedItem.ToString())
            {
                case "in":
                case "out":
                    this.tbMax.IsEnabled = true; break;
                case ">":
                case ">=":
                case "<":
                case "<=":
                case "!=":
                case "==":
                    this.tbMax.IsEnabled = false; break;
                case "&":
                case "|":
                case "^":
                    this.tbMax.IsEnabled = true;
                    this.lblEqual.Content = "==";
                    break;
                default:
                    break;
            }
        }

    }
}
