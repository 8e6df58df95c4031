/*
 * A WPF grid that shows a message, up to four labelled buttons and an optional system icon, and
 * reports which button was clicked. The constructor loads the markup and sets the message text.
 * DisplayButtons then shows as many buttons as there are labels and focuses the default one.
 * DisplayImage picks the icon. Button_Click turns the clicked button into a number from 1 to 4 and
 * raises OnButtonClick, which the hosting MessageBox form uses as its result. Labels pass through
 * TryAddKeyboardAccellerator, so each button gets a WPF underscore access key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace SmartFrame.App.Forms.Helper
{
    public partial class MessageBoxControl : Grid
    {
        /// <summary>
        /// Shadows System.EventArgs inside this class; Result carries the clicked button's number.
        /// </summary>
        internal class EventArgs : System.EventArgs
        {
            public int Result { get; set; }
        }

        internal delegate void EventHandler(object sender, EventArgs args);

        /// <summary>
        /// When nothing has subscribed, this stays null and Button_Click does nothing.
        /// </summary>
        internal event EventHandler OnButtonClick;

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.OnButtonClick != null)
            {
                EventArgs eventArgs = new EventArgs();
                // Any sender other than Button2, Button3 or Button4 is reported as 1.
                if (sender == Button4)
                {
                    eventArgs.Result = 4;
                }
                else if (sender == Button3)
                {
                    eventArgs.Result = 3;
                }
                else if (sender == Button2)
                {
                    eventArgs.Result = 2;
                }
                else
                {
                    eventArgs.Result = 1;
                }
                this.OnButtonClick(this, eventArgs);
            }
        }

        internal string Message
        {
            get
            {
                return TextBlock_Message.Text;
            }
            set
            {
                TextBlock_Message.Text = value;
            }
        }

        /// <summary>
        /// The getter returns the label as stored, so after setting "OK" it returns "_OK".
        /// </summary>
        internal string Button1Text
        {
            get
            {
                return Label1.Content.ToString();
            }
            set
            {
                Label1.Content = value.TryAddKeyboardAccellerator();
            }
        }

        internal string Button2Text
        {
            get
            {
                return Label2.Content.ToString();
            }
            set
            {
                Label2.Content = value.TryAddKeyboardAccellerator();
            }
        }

        internal string Button3Text
        {
            get
            {
                return Label3.Content.ToString();
            }
            set
            {
                Label3.Content = value.TryAddKeyboardAccellerator();
            }
        }

        internal string Button4Text
        {
            get
            {
                return Label4.Content.ToString();
            }
            set
            {
                Label4.Content = value.TryAddKeyboardAccellerator();
            }
        }

        internal MessageBoxControl(string message, List<string> btnLabels, MessageBoxImage image, int defButton)
        {
            InitializeComponent();
            Message = message;
            // The image starts hidden and only becomes visible if DisplayImage finds an icon.
            Image_MessageBox.Visibility = System.Windows.Visibility.Hidden;
            DisplayButtons(btnLabels, defButton);
            DisplayImage(image);
        }

        private void DisplayButtons(List<string> btnLabels, int defButton)
        {
            // A null list is treated like an empty one.
            if (btnLabels == null)
            {
                btnLabels = new List<string>();
            }
            switch (btnLabels.Count)
            {
                case 0:
                    // Adds to the list that was passed in, then recurses once into case 1, so the
                    // only button reads OK.
                    btnLabels.Add("OK");
                    DisplayButtons(btnLabels, defButton);
                    break;
                case 1:
                    // Button4's visibility is left as the markup sets it.
                    Button1Text = btnLabels[0];
                    Button1.Visibility = System.Windows.Visibility.Visible;
                    Button2.Visibility = System.Windows.Visibility.Hidden;
                    Button3.Visibility = System.Windows.Visibility.Hidden;
                    Button1.Focus();
                    break;
                case 2:
                    Button1Text = btnLabels[0];
                    Button2Text = btnLabels[1];
                    Button1.Visibility = System.Windows.Visibility.Visible;
                    Button2.Visibility = System.Windows.Visibility.Visible;
                    Button3.Visibility = System.Windows.Visibility.Hidden;
                    // A defButton of 1 or less focuses Button1, and any larger value focuses
                    // Button2.
                    if (2 > defButton)
                    {
                        Button1.Focus();
                    }
                    else
                    {
                        Button2.Focus();
                    }
                    break;
                // Only Button1 or Button2 can get focus here, so a defButton of 3 or 4 focuses
                // Button2.
                case 4:
                    Button1Text = btnLabels[0];
                    Button2Text = btnLabels[1];
                    Button3Text = btnLabels[2];
                    Button4Text = btnLabels[3];
                    Button1.Visibility = System.Windows.Visibility.Visible;
                    Button2.Visibility = System.Windows.Visibility.Visible;
                    Button3.Visibility = System.Windows.Visibility.Visible;
                    Button4.Visibility = System.Windows.Visibility.Visible;
                    if (2 > defButton)
                    {
                        Button1.Focus();
                    }
                    else
                    {
                        Button2.Focus();
                    }
                    break;
                // Reached for three labels and for five or more; with five or more, only the first
                // three labels are shown.
                default:
                    Button1Text = btnLabels[0];
                    Button2Text = btnLabels[1];
                    Button3Text = btnLabels[2];
                    Button1.Visibility = System.Windows.Visibility.Visible;
                    Button2.Visibility = System.Windows.Visibility.Visible;
                    Button3.Visibility = System.Windows.Visibility.Visible;
                    // A defButton of 1 or less focuses Button1, 2 focuses Button2, and 3 or more
                    // focuses Button3. For example, 0 gives Button1 and 7 gives Button3.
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

        private void DisplayImage(MessageBoxImage image)
        {
            System.Drawing.Icon icon;
            // MessageBoxImage aliases share values, so Error and Stop land in the Hand case,
            // Warning in Exclamation and Information in Asterisk. Values outside the enum fall to
            // the default, Information.
            switch (image)
            {
                default:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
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
                    // None leaves icon null, which hides the image below.
                    icon = null;
                    break;
            }
            if (icon != null)
            {
                // Converts the GDI icon with Util.ToImageSource.
                Image_MessageBox.Source = icon.ToImageSource();
                Image_MessageBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Image_MessageBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
