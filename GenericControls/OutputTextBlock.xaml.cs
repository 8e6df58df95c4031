/*
 * Shows text as styled paragraphs in a scrollable flow document, replacing or appending content.
 * Every update and the clear button go through Dispatcher.BeginInvoke, so they run on the UI
 * thread in the order they were queued.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls;

public partial class OutputTextBlock : UserControl
{
    public OutputTextBlock()
    {
        InitializeComponent();

        Output.Document.Blocks.Clear();
    }

    #region events
    void OnClearClicked(object sender, RoutedEventArgs e)
    {
        Output.Dispatcher.BeginInvoke(() =>
        {
            Output.Document.Blocks.Clear();
        });
    }//event	



    #endregion // events	
    #region methods
    void SetOutput(string text, bool append)
    {
        SetOutput(text, append, TextStyles.Normal);
    }//method	
    void SetOutput(string text, bool append, TextStyles style)
    {
        this.Dispatcher.BeginInvoke(() =>
        {
            if (!append)
                Output.Document.Blocks.Clear();

            // The scroll position is read before the new paragraph is added, so the view follows
            // new output only if the user was already at the bottom.
            bool currentlyAtBottom = (svOutput.ScrollableHeight == svOutput.VerticalOffset);

            Paragraph p = new() { Margin = new Thickness(0, 0, 0, 3) };
            // Error text is drawn in red and Debug text in blue. Any other style is added as plain
            // text with the default color.
            switch (style) {
                case TextStyles.Error:
                    p.Inlines.Add(new Run(text) { Foreground = Brushes.Red });
                    break;
                case TextStyles.Debug:
                    p.Inlines.Add(new Run(text) { Foreground = Brushes.Blue});
                    break;
                default:
                    p.Inlines.Add(text);
                    break;
            }
            Output.Document.Blocks.Add(p);

            if (currentlyAtBottom)
                svOutput.ScrollToEnd();
        });
    }//method	

    public void SetText(string text)
    {
        SetOutput(text, false);
    }
    public void SetText(string text, TextStyles style)
    {
        SetOutput(text, false, style);
    }
    public void AppendText(string text)
    {
        SetOutput(text, true);
    }
    public void AppendText(string text, TextStyles style)
    {
        SetOutput(text, true, style);
    }

    #endregion // methods

}//class
