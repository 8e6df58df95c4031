using SmartFrame.App.Manager.Helper;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace SmartFrame.App.Forms
{
  /// <summary>
  /// Interaction logic for AboutBox.xaml
  /// </summary>
  public partial class AboutBox_TrafficUI : Window
  {
    bool showAsRegistrationDialog = false;
    bool showAsStartUpDialog = false;

    uint[] registerRequestCode = new uint[6];
    uint[] registerAccessCode = new uint[6];

    public AboutBox_TrafficUI()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Write Version to the textfield
    /// </summary>
    public string VersionText
    {
      get { return lblVersion.Text; }
      set 
      { 
        lblVersion.Text = value; 
      }
    }

    /// <summary>
    /// Sets wether to show as registration dialog or not.
    /// </summary>
    public bool ShowAsRegistrationDialog { set { showAsRegistrationDialog = value; } }

    /// <summary>
    /// Sets wether to show as startup dialog or not.
    /// </summary>
    public bool ShowAsStartUpDialog { set { showAsStartUpDialog = value; } }

    /// <summary>
    /// Writes the company logo to the picture box when the Window is loaded
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // insert bitmaps
        object logo = SmartFrame.App.Properties.Resources.Logo_Large;
        SmartFrame.WPF.Controls.NativeHelper.SetBitmapSource(logo, PictureBoxLogo);
      }
      catch { }

      // The startup screen shows this text until the first UpdateStartUpStatus call.
      lblStartUpStatus.Text = Properties.Resources.stringLoadModuleSettings;

      // switch all dialogs off
      grdRegistration.Visibility = Visibility.Hidden;
      grdStartup.Visibility = Visibility.Hidden;
      // Only registration mode shows the OK/Cancel menu. The about and startup screens have no
      // buttons.
      grdMenu.Visibility = Visibility.Hidden;

      // then let us see what to turn on..
      if (showAsRegistrationDialog)
      {
        // switch all dialogs off
        grdRegistration.Visibility = Visibility.Hidden;

        // write registration information dialog
        lblRegistrationRequestCode.Text = SmartFrame.App.Properties.Resources.stringRegistrationRequestCode;
        lblRegistrationAccessCode.Text = SmartFrame.App.Properties.Resources.stringRegistrationAccessCode;
        btnCopyRequestCode.Content = SmartFrame.App.Properties.Resources.btnCopyRequestCode;
        btnPasteAccessCode.Content = SmartFrame.App.Properties.Resources.btnPasteAccessCode;

        grdRegistration.Visibility = Visibility.Visible;
        grdMenu.Visibility = Visibility.Visible;

        // X8 pads to eight uppercase hex digits, for example 255 gives "000000FF". This matches
        // the 8-character access fields.
        txtRequestCode0.Text = registerRequestCode[0].ToString("X8");
        txtRequestCode1.Text = registerRequestCode[1].ToString("X8");
        txtRequestCode2.Text = registerRequestCode[2].ToString("X8");
        txtRequestCode3.Text = registerRequestCode[3].ToString("X8");
        txtRequestCode4.Text = registerRequestCode[4].ToString("X8");
        txtRequestCode5.Text = registerRequestCode[5].ToString("X8");

        this.Title = SmartFrame.App.Properties.Resources.stringRegistration;

        btnOK.Content = SmartFrame.App.Properties.Resources.btnRegister;
        btnCancel.Content = SmartFrame.App.Properties.Resources.Cancel;

      }
      else if (showAsStartUpDialog)
      {
        // switch the startup dialog on
          grdStartup.Visibility = Visibility.Visible;

          this.Title = SmartFrame.App.Properties.Resources.title_StartUpDialog;
      }
      else
      {
          this.Title = SmartFrame.App.Properties.Resources.title_AboutBox;
      }

      // handle protection
      string sAppText = SmartFrame.App.Properties.Brand.Translate("Traffic UI") + " | " + Enum.GetName(typeof(ProtectionHelper.ProtectionSwitches), ProtectionHelper.Instance.ProtectionSwitch);
      // The "(US)" suffix is added only under full_registry protection.
      if (ProtectionHelper.Instance.ProtectionSwitch == ProtectionHelper.ProtectionSwitches.full_registry)
      {
        if (ProtectionHelper.Instance.isRegisteredUS) sAppText += " (US)";
      }
      lblApp.Text = sAppText;

      // this is a bit hacky, but as we are running async in an event
      // and we need the assenmbly stuff later, we request it here
      lblVersion.Text = "v " + Assembly.GetEntryAssembly().GetName().Version.ToString();

      // product copyright
      lblCopyright.Text = "Copyright © 2009-2025";

    }

    /// <summary>
    /// Set this before the window loads. Window_Loaded reads indexes 0..5, so the array needs at
    /// least six entries.
    /// </summary>
    public uint[] RegisterRequestCode { set { registerRequestCode = value; } }
    public uint[] RegisterAccessCode { get { return registerAccessCode; } }

    /// <summary>
    /// Updates information in UI from oder thread.
    /// </summary>
    /// <param name="percentage">percent (0..100) shown in the progress bar</param>
    /// <param name="stateString">displayed string should reflect state</param>
    public void UpdateStartUpStatus(int percentage, string stateString)
    {
      // Invoke is synchronous, so the calling thread waits until the UI thread has run this at
      // Background priority, which is below input and rendering. It may be called from any thread.
      Dispatcher.Invoke(new Action(() =>
                                    {
                                      if (percentage == 5)
                                      {
                                        lblVersion.InvalidateVisual();
                                        lblCopyright.InvalidateVisual();
                                      }

                                      // Values outside 0..100 leave the bar where it is. Passing
                                      // -1 with a text updates only the status line.
                                      if (((percentage >= 0) && (percentage <= 100)))
                                      {
                                        progStartupBar.Value = percentage;
                                      }

                                      // Only an empty string keeps the previous status text.
                                      if (stateString != string.Empty)
                                      {
                                        lblStartUpStatus.Text = stateString;
                                      }
                                    }), DispatcherPriority.Background);

    }

    /// <summary>
    /// reads the access code from the clipboard and spreads its parts
    /// over the access code fields
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>  
    private void btnPasteAccessCode_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        string accCode = Clipboard.GetText();

        // Spaces and line breaks become dashes before the split, so "AB12 CD34\r\nEF56" gives
        // "AB12", "CD34" and "EF56". The empty pieces from CR LF are dropped.
        accCode = accCode.Replace(" ", "-");
        accCode = accCode.Replace("\n", "-");
        accCode = accCode.Replace("\r", "-");
        string[] hexCodes = accCode.Split(new[] { '\n', '\r', ' ', '\t', '-', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

        // Fields with no matching part keep their old text. Parts after the sixth are ignored.
        if (hexCodes.Length > 0) txtRegistrationAccess0.Text = hexCodes[0];
        if (hexCodes.Length > 1) txtRegistrationAccess1.Text = hexCodes[1];
        if (hexCodes.Length > 2) txtRegistrationAccess2.Text = hexCodes[2];
        if (hexCodes.Length > 3) txtRegistrationAccess3.Text = hexCodes[3];
        if (hexCodes.Length > 4) txtRegistrationAccess4.Text = hexCodes[4];
        if (hexCodes.Length > 5) txtRegistrationAccess5.Text = hexCodes[5];
      }
      catch { }
    }

    /// <summary>
    /// shows the code request dialog for the request code
    /// and copies the request code to the clipboard
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>  
    private void btnCopyRequestCode_Click(object sender, RoutedEventArgs e)
    {
      // write the information we have to copy to the clipboard
      string RUN = txtRequestCode0.Text + " " + txtRequestCode1.Text + " " + txtRequestCode2.Text +
                   " " + txtRequestCode3.Text + " " + txtRequestCode4.Text + " " + txtRequestCode5.Text;

      // build the mail data:
      string brand = SmartFrame.App.Properties.Brand.Translate("Branetor");
      string mailAdress = SmartFrame.App.Properties.Brand.RegisterMailAddress;
      string intro = string.Format(Properties.Resources.str_RequestRegistrationIntro, brand, SmartFrame.App.Properties.Brand.TMSupportGroup, mailAdress);
      // The space-joined request code fills placeholder {0}. The paste handler splits on the same
      // spaces.
      string requestBody = string.Format(Properties.Resources.str_RequestRegistrationBody, RUN, brand);

      CodeRequest_TrafficUI request = new CodeRequest_TrafficUI(intro, requestBody, mailAdress);
      // This blocks until the request dialog is closed. The clipboard is filled only after that.
      request.ShowDialog();
      request.Close();


      // and insert in clipboard - if we are successful we are done here
      try
      {
        // Clipboard errors are ignored, and the dialog stays open either way.
        Clipboard.SetText(RUN);
      }
      catch { } // but..


    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // HexNumber takes bare hex digits only, with no "0x" prefix. More than 8 significant
        // digits overflows a uint. On any failure the message is shown and the dialog stays open.
        // Entries parsed before the failing field stay overwritten.
        registerAccessCode[0] = uint.Parse(txtRegistrationAccess0.Text, NumberStyles.HexNumber);
        registerAccessCode[1] = uint.Parse(txtRegistrationAccess1.Text, NumberStyles.HexNumber);
        registerAccessCode[2] = uint.Parse(txtRegistrationAccess2.Text, NumberStyles.HexNumber);
        registerAccessCode[3] = uint.Parse(txtRegistrationAccess3.Text, NumberStyles.HexNumber);
        registerAccessCode[4] = uint.Parse(txtRegistrationAccess4.Text, NumberStyles.HexNumber);
        registerAccessCode[5] = uint.Parse(txtRegistrationAccess5.Text, NumberStyles.HexNumber);

        // Setting DialogResult closes the dialog, and the caller then reads RegisterAccessCode.
        DialogResult = true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }


    }



  }
}
