using System.Diagnostics;
using System.Windows;

namespace SmartFrame.App.Forms
{
  /// <summary>
  /// Interaction logic for CodeRequest.xaml
  /// </summary>
  public partial class CodeRequest_TrafficUI : Window
  {
    string mailBody = string.Empty;
    string mailTo = string.Empty;

    /// <summary>
    /// Shows a code request that can be mailed or copied.
    /// </summary>
    /// <param name="intro">dialog headline</param>
    /// <param name="body">request body (intended as mail body)</param>
    /// <param name="to">mail recipient</param>
    public CodeRequest_TrafficUI(string intro, string body = "", string to="")
    {
      InitializeComponent();

      // Mail and copy use the current text box content, so user edits to the body are what is
      // sent.
      mailBody = body;
      mailTo = to;

      textIntro.Text = intro;
      txtRequest.Text = mailBody;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void btnCopy_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // CR was bugged in some cases (after outlook)
        Clipboard.SetText(txtRequest.Text.Replace("\n", "\r\n"));
      }
      catch { }
    }

    private void btnMail_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        string body = txtRequest.Text;
        // Each line feed becomes an encoded CR LF, so the mail body keeps its line breaks.
        body = body.Replace("\n", "%0d%0A");

        // Any failure to start the mail handler is ignored.
        Process.Start(string.Format("mailto:{0}?subject=Registration Code Request&body={1}", mailTo, body));
      }
      catch { }
    }
  }
}
