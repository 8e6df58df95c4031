/*
 * Describes one highlighting rule: keywords or regular expressions, plus the colours and font
 * flags for text they match. Each rule scans a string into RuleMatch entries, and the static
 * ScanText gathers them across several rules for HighlightTextBlock to sort and render. CreateRun
 * turns a rule's styling into a WPF Run. Merge and Combine blend two rules' styling into a new
 * rule. Setters raise change notification only when the value differs.
 */
namespace SmartFrame.WPF.Controls {
    using SmartFrame.Basic;
    using SmartFrame.Generic;
    using SmartFrame.Generic.TypeConverters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Documents;
    using Math = System.Math;

    [Serializable]
    public class HighlightRule : INotifyPropertyChangedImpl {        
        /// <summary>
        /// One hit from a scan: Index is the zero-based start in the scanned text, Keyword is the
        /// text rendered for it, and Rule supplies the styling.
        /// </summary>
        public struct RuleMatch {
            public int Index;
            public string Keyword;
            public HighlightRule Rule;
        }

        /// <summary>
        /// Starts with one placeholder entry, so a new rule matches "Keyword" until the list is
        /// edited or replaced.
        /// </summary>
        ObservableList<string> keywords = new ObservableList<string>{"Keyword"};
        bool isRegex;
        Color foreground = Color.Black;
        Color background = Color.Transparent;
        bool bold, italics, underline;

        [Editor("System.Windows.Forms.Design.StringCollectionEditor,System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ConcatValueConverter))]
        public ObservableList<string> Keywords {
            get => keywords;
            set {
                // Compared by reference, so edits made inside the list raise no notification from
                // this setter.
                if(keywords != value) {
                    keywords = value;
                    NotifyPropertyChanged("Keywords");
                }
            }
        }

        /// <summary>
        /// Shared rule with default styling that HighlightTextBlock uses for text between matches;
        /// changing its properties restyles that text in every block on its next rebuild.
        /// </summary>
        public static HighlightRule Default {get;} = new HighlightRule();
        public bool IsRegex {
            get => isRegex;
            set {
                if(isRegex != value) {
                    isRegex = value;
                    NotifyPropertyChanged("IsRegex");
                }
            }
        }
        public Color Foreground {
            get => foreground;
            set {
                if(foreground != value) {
                    foreground = value;
                    NotifyPropertyChanged("Foreground");
                }
            }
        }
        public Color Background {
            get => background;
            set {
                if(background != value) {
                    background = value;
                    NotifyPropertyChanged("Background");
                }
            }
        }
        public bool Bold {
            get => bold;
            set {
                if(bold != value) {
                    bold = value;
                    NotifyPropertyChanged("Bold");
                }
            }
        }
        public bool Italics {
            get => italics;
            set {
                if(italics != value) {
                    italics = value;
                    NotifyPropertyChanged("Italics");
                }
            }
        }
        public bool Underline {
            get => underline;
            set {
                if(underline != value) {
                    underline = value;
                    NotifyPropertyChanged("Underline");
                }
            }
        }

        public Run CreateRun(string text) {
            var run = new Run(text) {
                Foreground = ColorToBrushConverter.ColorToMediaBrush(Foreground),
                Background = ColorToBrushConverter.ColorToMediaBrush(Background),
                FontWeight = Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = Italics ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                TextDecorations = Underline ? TextDecorations.Underline : null
            };
            return run;
        }

        /// <summary>
        /// Builds a new rule and leaves both inputs unchanged; its Keywords and IsRegex are left at
        /// their defaults. Colours go through Combine and font flags are ORed. For example, black
        /// (A255 R0) with red (A255 R255) gives alpha min(255, 360) = 255 and R 255, which is red.
        /// </summary>
        public HighlightRule Merge(HighlightRule other) {
            var merged = new HighlightRule();
            merged.Foreground = Combine(Foreground, other.Foreground);
            merged.Background = Combine(Background, other.Background);
            merged.Bold = Bold || other.Bold;
            merged.Italics = Italics || other.Italics;
            merged.Underline = Underline || other.Underline;
            return merged;
        }

        /// <summary>
        /// Each channel becomes the square root of the sum of its squared inputs, capped at 255, so the stronger
        /// input dominates. For example, R values 30 and 40 give 50. One colour comes back
        /// unchanged, and no colours give all-zero ARGB.
        /// </summary>
        public static Color Combine(params Color[] colors) {
            int alpha = 0, r = 0, g = 0, b = 0;
            foreach (var color in colors) {
                alpha += color.A * color.A;
                r += color.R * color.R;
                g += color.G * color.G;
                b += color.B * color.B;
            }
            alpha = Math.Min(255, (int)Math.Sqrt(alpha));
            r = Math.Min(255, (int)Math.Sqrt(r));
            g = Math.Min(255, (int)Math.Sqrt(g));
            b = Math.Min(255, (int)Math.Sqrt(b));
            return Color.FromArgb(alpha, r, g, b);
        }

        /// <summary>
        /// Hands the list back as passed in; overlapping matches are resolved later by
        /// CreateInlines, which skips any match starting inside an earlier one.
        /// </summary>
        static List<RuleMatch> MergeMatches(List<RuleMatch> matches) {
            return matches;
        }

        /// <summary>
        /// Returns an empty list for null or empty text or rules. Otherwise it appends matches rule
        /// by rule, unsorted. Because CreateInlines sorts with a stable OrderBy, the earlier rule
        /// wins when two match at the same index.
        /// </summary>
        public static List<RuleMatch> ScanText(string text, IEnumerable<HighlightRule> rules) {
            var matches = new List<RuleMatch>();
            if(string.IsNullOrEmpty(text) || rules == null || rules.Count() == 0)
                return matches;
            foreach (var rule in rules) {
                matches.AddRange(rule.ScanText(text));
            }
            return MergeMatches(matches);
        }

        public List<RuleMatch> ScanText(string text) {
            if(!IsRegex) {
                return ScanTextKeyword(text);
            } else {
                return ScanTextRegex(text);
            }
        }

        /// <summary>
        /// Finds each keyword ignoring case, ordinally; the search resumes after each hit, so "aa"
        /// in "aaaa" matches at 0 and 2, not 1.
        /// </summary>
        public List<RuleMatch> ScanTextKeyword(string text) {
            var matches = new List<RuleMatch>();

            foreach (var keyword in Keywords) {
                // Required: IndexOf with an empty string returns the start index, and adding
                // length zero would never advance the loop.
                if (string.IsNullOrEmpty(keyword))
                    continue;
                try {
                    int index = 0;
                    while (index < text.Length) {
                        index = text.IndexOf(keyword, index, StringComparison.OrdinalIgnoreCase);
                        if (index == -1)
                            break;
                        matches.Add(new RuleMatch {Index = index, Keyword = keyword, Rule = this});
                        index += keyword.Length;
                    }
                } catch {}
            }
            return matches;
        }

        /// <summary>
        /// Each entry is a case-sensitive pattern with default options, and every match records its
        /// actual matched text. A pattern that fails to parse throws inside the try and is skipped
        /// without stopping the other entries.
        /// </summary>
        public List<RuleMatch> ScanTextRegex(string text) {
            var matches = new List<RuleMatch>();
            foreach (var keyword in Keywords) {
                try {
                    foreach (Match match in Regex.Matches(text, keyword)) {
                        matches.Add(new RuleMatch { Index = match.Index, Keyword = match.Value, Rule = this });
                    }
                } catch {}
            }
            return matches;
        }
    }
}
