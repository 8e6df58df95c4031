/*
 * Shows a string as WPF inlines, styling the parts matched by a list of highlight rules. Changing
 * Text or Rules, or a PropertyChanged event from the current Rules list, calls UpdateHighlight,
 * which rebuilds Block's inlines from scratch through CreateInlines. The list subscription goes
 * through the weak-event PropertyChangedEventManager and moves from the old list to the new one
 * whenever Rules is replaced.
 */
namespace SmartFrame.WPF.Controls {
    using SmartFrame.Basic;
    using SmartFrame.Generic.TypeConverters;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Color = System.Drawing.Color;
    /// <summary>
    /// Interaction logic for HighlightTextBlock.xaml
    /// </summary>
    public partial class HighlightTextBlock : UserControl {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata(null, OnTextPropertyChanged));

        /// <summary>
        /// Registered without a change callback, so setting it does not rebuild the inlines.
        /// </summary>
        public static readonly DependencyProperty TextStyleProperty =
            DependencyProperty.Register("TextStyle", typeof(Style), typeof(HighlightTextBlock));
        
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Style TextStyle {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        public static readonly DependencyProperty RulesProperty =
            DependencyProperty.Register("Rules", typeof(ObservableList<HighlightRule>), 
                typeof(HighlightTextBlock), new PropertyMetadata(null, 
                OnRulesPropertyChanged));

        public ObservableList<HighlightRule> Rules {
            get { return (ObservableList<HighlightRule>)GetValue(RulesProperty); }
            set { SetValue(RulesProperty, value); }
        }

        public HighlightTextBlock() {
            InitializeComponent();
        }
        
        static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            var block = source as HighlightTextBlock;
            if(block == null)
                return;
            block.UpdateHighlight();
        }

        static void OnRulesPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            var block = source as HighlightTextBlock;
            if(block == null)
                return;            
            block.UpdateHighlight();
            // Detaching keeps a replaced list from refreshing this block; the empty property name
            // subscribes to every property change of the list.
            var oldCollection = args.OldValue as ObservableList<HighlightRule>;
            if(oldCollection != null)
                PropertyChangedEventManager.RemoveHandler(oldCollection, block.Rules_PropertyChanged, string.Empty);
            var newCollection = args.NewValue as ObservableList<HighlightRule>;
            if(newCollection != null)
                PropertyChangedEventManager.AddHandler(newCollection, block.Rules_PropertyChanged, string.Empty);
        }

        void Rules_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdateHighlight();
        }

        void UpdateHighlight() {
            var inlines = CreateInlines(Text, Rules);
            Block.Inlines.Clear();
            Block.Inlines.AddRange(inlines);
        }

        /// <summary>
        /// Sorts matches by index and walks them with a position cursor. A match starting before
        /// the cursor overlaps one already emitted and is skipped. Gaps and any tail use
        /// HighlightRule.Default. Example: "red car" with (0,"red"), (1,"ed"), (4,"car"): "red"
        /// moves the cursor to 3, "ed" is skipped, " " fills 3..4, and "car" ends at 7, leaving no
        /// tail.
        /// </summary>
        static List<Inline> CreateInlines(string text, 
            IEnumerable<HighlightRule> rules) {
            var inlines = new List<Inline>();
            if(string.IsNullOrEmpty(text)) return inlines;
            List<HighlightRule.RuleMatch> matches = HighlightRule.ScanText(text, rules);
            if(matches.Count == 0) {
                // With no matches the text becomes a plain Run with no explicit styling, unlike
                // the Default-styled gap runs.
                inlines.Add(new Run(text));
            } else {
                matches = matches.OrderBy(a => a.Index).ToList();
                int location = 0;
                foreach (HighlightRule.RuleMatch match in matches) {
                    if (match.Index < location)
                        continue;
                    var substr = text.Substring(location, match.Index - location);
                    if (substr.Length > 0) {
                        inlines.Add(HighlightRule.Default.CreateRun(substr));
                        location += substr.Length;
                    }

                    inlines.Add(match.Rule.CreateRun(match.Keyword));
                    location += match.Keyword.Length;
                }
                if(location < text.Length) {
                    inlines.Add(HighlightRule.Default.CreateRun(text.Substring(location)));
                }
            }
            return inlines;
        }
    }
}
