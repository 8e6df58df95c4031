/*
 * Shows a modal message window with a text, up to four labelled buttons and an optional system
 * icon, and returns the number of the button pressed. Every static Show overload fills in defaults
 * and ends in the six-argument one, which runs ShowSTA on a separate STA thread. ShowSTA builds
 * the window from a Par and blocks in ShowDialog. A click goes through Button_Click and
 * OnButtonClick into the static Result and closes the window. The caller waits on that thread and
 * aborts it once no window with the caption exists, while a 30-second timer posts WM_CLOSE;
 * closing without a click leaves Result at the default button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;



using System.Runtime.InteropServices;  
using System.Timers;
using System.Threading;

namespace SmartFrame.WPF.Controls
{
    /// <summary>  
    /// Interaktionslogik für MessageBox.xaml  
    /// </summary>  
    public partial class MessageBox: System.Windows.Window
    {

      #region Data members

      /// <summary>
      /// Carries the 1-based number of the clicked button from Button_Click to the OnButtonClick
      /// subscribers.
      /// </summary>
      internal class EventArgs : System.EventArgs
      {
        #region Public Properties

        public int Result { get; set; }

        #endregion
      }

      internal delegate void EventHandler(object sender, EventArgs args);

      /// <summary>
      /// Static, so every box shares it. Show presets it to the default button, and
      /// MessageBox_OnButtonClick overwrites it on a click.
      /// </summary>
      protected static int Result = 0;
      internal event EventHandler OnButtonClick;
      /// <summary>
      /// Title of the box currently shown. The wait loop and the close timer find the window by it,
      /// and an empty value means none is active.
      /// </summary>
      protected static string currentMsgBoxCaption = string.Empty;

      #endregion Data members

      #region Public and protected methods

      // Declare the FindWindow API function  
      [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
      protected static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);
      // Declare the PostMessage API function to send messages to a window  
      [DllImport("user32.Dll")]
      protected static extern int PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
      private const uint WM_CLOSE = 16; // WM_CLOSE is sent to close the window  

      /// <summary>
      /// Button4, Button3 and Button2 map to 4, 3 and 2. Any other sender, Button1 included, counts
      /// as 1.
      /// </summary>
      protected virtual void Button_Click(object sender, RoutedEventArgs e)
      {
        int result = -1;

        if (sender == Button4)
        {
          result = 4;
        }
        else if (sender == Button3)
        {
          result = 3;
        }
        else if (sender == Button2)
        {
          result = 2;
        }
        else
        {
          result = 1;
        }

        RaiseOnButtonClickedEvent(result);
      }

      protected void RaiseOnButtonClickedEvent(int result)
      {
        if (OnButtonClick != null)
        {
          OnButtonClick(this, new EventArgs() { Result = result});
        }
      }

      /// <summary>
      /// Subscribed in Init, so only boxes built from a Par store the result and close on a click.
      /// </summary>
      private void MessageBox_OnButtonClick(object sender, EventArgs args)
      {
        Result = args.Result;
        Close();
      }

      #endregion Public and protected methods

      #region Public properties

      internal String Message
      {
        get { return TextBlock_Message.Text; }
        set { TextBlock_Message.Text = value; }
      }

      internal String Button1Text
      {
        get { return Button1.Content.ToString(); }
        set { Button1.Content = Util.TryAddKeyboardAccellerator(value); }
      }

      internal String Button2Text
      {
        get { return Button2.Content.ToString(); }
        set { Button2.Content = Util.TryAddKeyboardAccellerator(value); }
      }

      internal String Button3Text
      {
        get { return Button3.Content.ToString(); }
        set { Button3.Content = Util.TryAddKeyboardAccellerator(value); }
      }

      internal String Button4Text
      {
        get { return Button4.Content.ToString(); }
        set { Button4.Content = Util.TryAddKeyboardAccellerator(value); }
      }

      #endregion Public properties

      #region Creation and destruction

      /// <summary>
      /// Leaves the buttons, image and title as the XAML defines them, because Init is not called.
      /// </summary>
      public MessageBox ()
      {
        InitializeComponent();
      }

      protected MessageBox(Par par)
      {
        InitializeComponent();
        Init(par);
      }

      /// <summary>
      /// Fills the text, buttons, icon and title from par, then subscribes the handler that stores
      /// the result and closes the window.
      /// </summary>
      protected void Init(Par par)
      {
        this.par = par;
        Message = par.message;
        Image_MessageBox.Visibility = Visibility.Collapsed;

        DisplayButtons(par.btnLabels, par.defButton);
        DisplayImage(par.image);
        Title = par.caption;
        OnButtonClick += MessageBox_OnButtonClick;
      }

      #endregion Creation and destruction

      #region Helper methods

      /// <summary>
      /// Shows one button per label, e.g. ["Yes","No"] shows Button1 and Button2 and focuses
      /// Button2 only when defButton is 2 or more. A null or empty list gets "OK" added to the list
      /// passed in, and the method calls itself once with that single label.
      /// </summary>
      private void DisplayButtons(List<string> btnLabels, int defButton)
      {
        if(btnLabels == null)
        {
          btnLabels = new List<string>();
        }

        switch (btnLabels.Count)
        {
          case 0:
            btnLabels.Add("OK");
            DisplayButtons(btnLabels, defButton);
            break;
          case 1:
            Button1Text = btnLabels[0];
            Button1.Visibility = Visibility.Visible;
            Button2.Visibility = Visibility.Collapsed;
            Button3.Visibility = Visibility.Collapsed;
            Button1.Focus();
            break;
          case 2:
            Button1Text = btnLabels[0];
            Button2Text = btnLabels[1];

            Button1.Visibility = Visibility.Visible;
            Button2.Visibility = Visibility.Visible;
            Button3.Visibility = Visibility.Collapsed;
            if( 2 > defButton)
            {
              Button1.Focus();
            }
            else
            {
              Button2.Focus();
            }
            break;
        // With four labels only Button1 or Button2 receives focus, so a defButton of 3 or 4 still
        // focuses Button2.
        case 4:
          Button1Text = btnLabels[0];
          Button2Text = btnLabels[1];
          Button3Text = btnLabels[2];
          Button4Text = btnLabels[3];

          Button1.Visibility = Visibility.Visible;
          Button2.Visibility = Visibility.Visible;
          Button3.Visibility = Visibility.Visible;
          Button4.Visibility = Visibility.Visible;
          if (2 > defButton)
          {
            Button1.Focus();
          }
          else
          {
            Button2.Focus();
          }
          break;
        // With three labels, or more than four, only the first three are shown. A defButton below
        // 2, equal to 2, or 3 and above focuses Button1, Button2 or Button3.
        default:
            Button1Text = btnLabels[0];
            Button2Text = btnLabels[1];
            Button3Text = btnLabels[2];

            Button1.Visibility = Visibility.Visible;
            Button2.Visibility = Visibility.Visible;
            Button3.Visibility = Visibility.Visible;
            if (2 > defButton)
            {
              Button1.Focus();
            }
            else if (3 > defButton)
            {
              Button2.Focus();
            }
            else
            {
              Button3.Focus();
            }
            break;
        }
      }

      /// <summary>
      /// Maps the WPF image kind to a system icon. Error, Stop, Warning and Information share
      /// values with Hand, Exclamation and Asterisk, so only None hides the image, and any other
      /// value falls back to the information icon.
      /// </summary>
      private void DisplayImage(MessageBoxImage image)
      {
        System.Drawing.Icon icon = null;

        switch (image)
        {
          case MessageBoxImage.Exclamation:
            icon = System.Drawing.SystemIcons.Exclamation;
            break;

          case MessageBoxImage.Hand:
            icon = System.Drawing.SystemIcons.Hand;
            break;

          case MessageBoxImage.Asterisk:
            icon = System.Drawing.SystemIcons.Information;
            break;

          case MessageBoxImage.Question:
            icon = System.Drawing.SystemIcons.Question;
            break;

          case MessageBoxImage.None:
            icon = null;
            break;

          default:
            icon = System.Drawing.SystemIcons.Information;
            break;
        }

        if (icon != null)
        {
          Image_MessageBox.Source = Util.ToImageSource(icon);
          Image_MessageBox.Visibility = Visibility.Visible;
        }
        else
        {
          Image_MessageBox.Visibility = Visibility.Collapsed;
        }
      }

      #endregion Helper methods

      #region static interface
      /// Force to display the message box with or without a parent  
      public static int Show (object owner, string message)
      {
        return Show(owner, message, MessageBoxImage.None);
      }

      public static int Show(object owner, string message, MessageBoxImage image)
      {
        // The empty list ends up as a single OK button in DisplayButtons.
        return Show(owner, message, new List<string>(), image);
      }

      public static int Show(object owner, string message, List<string> btnLabels)
      {
        return Show(owner, message, btnLabels, MessageBoxImage.None);
      }

      public static int Show(object owner, string message, List<string> btnLabels, int defButton)
      {
        return Show(owner, message, btnLabels, MessageBoxImage.None, defButton);
      }

      public static int Show(object owner, string message, List<string> btnLabels, MessageBoxImage image)
      {
        return Show(owner, message, btnLabels, image, 1);
      }

      public static int Show(object owner, string message, List<string> btnLabels, MessageBoxImage image, int defButton)
      {
        // Overloads without a caption pass an empty title.
        return Show(owner, message, "", btnLabels, image, defButton);
      }

      public static int Show(object owner, string message, string caption)
      {
        return Show(owner, message, caption, MessageBoxImage.None);
      }

      public static int Show(object owner, string message, string caption, MessageBoxImage image)
      {
        return Show(owner, message, caption, new List<string>(), image);
      }

      /// Force to display the message box with or without a parent  
      public static int Show(object owner, string message, string caption, List<string> btnLabels)
      {
        return Show(owner, message, caption, btnLabels, MessageBoxImage.None);
      }

      public static int Show(object owner, string message, string caption, List<string> btnLabels, int defButton)
      {
        return Show(owner, message, caption, btnLabels, MessageBoxImage.None, defButton);
      }

      /// Force to display the message box with or without a parent .
      /// It returns the button selected  
      public static int Show(object owner, string message, string caption, List<string> btnLabels, MessageBoxImage image)
      {
        return Show(owner, message, caption, btnLabels, image, 1);
      }

      public static int Show(object owner, string message, string caption, List<string> btnLabels, MessageBoxImage image, int defButton)
      {
        // If the box closes without a button click, e.g. by the timer, the thread abort or the
        // window's own close button, this preset is what Show returns.
        Result = defButton;
        System.Timers.Timer timer = null;
        try
        {
          currentMsgBoxCaption = caption;
          // Raises OnCloseMessageBox every 30 seconds until it is disposed in finally.
          timer = new System.Timers.Timer(TimeSpan.FromMilliseconds(30000).TotalMilliseconds);
          timer.Elapsed += OnCloseMessageBox;
          timer.Enabled = true;
          // WPF windows need an STA thread, so the window lives on this new thread while the
          // caller only waits.
          Thread showWindow = new System.Threading.Thread(ShowSTA);
          showWindow.SetApartmentState(ApartmentState.STA);
          showWindow.Start(new Par(owner, caption, message, btnLabels, image, defButton));
          /// try to wait until ShowSTA is finished
          ///    but abort as soon as there is no longer a msgbox available   => auto-hide feature
          ///        as the thread won't abort because waiting for the box to get closed
          ///    after 30s close the box in any case (if at all)
          for(int timeout = 5000; !showWindow.Join(timeout); timeout = 1000)
          {
            // After the first 5-second wait, and after each later 1-second wait, a missing window
            // with this title means the box is gone, so the thread is aborted and waiting stops.
            if (FindWindowByCaption(IntPtr.Zero, currentMsgBoxCaption) == IntPtr.Zero)
            {
              showWindow.Abort();
              break;
            }
          }
        }
        catch { }
        finally
        {
          // Clearing the caption first makes any timer tick still running return without searching
          // for a window.
          currentMsgBoxCaption = string.Empty;
          if (null != timer)
          {
            timer.Enabled = false;
            timer.Dispose();
            timer = null;
          }
        }
        return Result;
      }

      /// <summary>
      /// Arguments of the shown box, stored by Init.
      /// </summary>
      protected Par par { get; set; }

      /// <summary>
      /// Runs on a timer thread, so it closes the window through the Win32 message queue instead of
      /// touching the WPF object. FindWindow with a zero class pointer matches by title alone.
      /// </summary>
      protected static void OnCloseMessageBox(object sender, ElapsedEventArgs e)
      {
          if (string.IsNullOrEmpty(currentMsgBoxCaption))
          { 
            return;
          }

          var hWndMsg = FindWindowByCaption(IntPtr.Zero, currentMsgBoxCaption);
          if (hWndMsg != IntPtr.Zero)
          {
            PostMessage(hWndMsg, WM_CLOSE, 0, 0);
          }
      }

      /// <summary>
      /// Thread entry point, where p is the Par given to Thread.Start. ShowDialog blocks this
      /// thread until the window closes.
      /// </summary>
      protected static void ShowSTA(object p)
      {
        try
        {
          MessageBox msgBox = new MessageBox(p as Par)
              {
                  SizeToContent = SizeToContent.WidthAndHeight
              };
          SmartFrame.WPF.Controls.AppHelpers.setOwner(msgBox, null);
          msgBox.ShowDialog();
        }
        catch { }
        finally
        {
          (p as Par).owner = null;
        }
      }
      
      /// <summary>
      /// Bundles Show's arguments into the single object that Thread.Start can pass to ShowSTA.
      /// </summary>
      protected class Par
      {
        public string caption;
        public string message;
        public List<string> btnLabels;
        public MessageBoxImage image;
        public int defButton;
        public object owner;

        public Par(object owner, string caption, string message, List<string> btnLabels, MessageBoxImage image, int defButton)
        {
          this.caption = caption;
          this.message = message;
          this.btnLabels = btnLabels;
          this.image = image;
          this.defButton = defButton;
          this.owner = owner;
        }
    }

      #endregion static interface
    }
}
