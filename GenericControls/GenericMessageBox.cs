using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Generic implementition of a message box. Can be used with any SmartFrame.WPF.Controls.MessageBox derived
    /// user control.
    /// </summary>
    /// <typeparam name="T">Type for either a CheckBox or a ComboBox user control</typeparam>
    public abstract class GenericMessageBox<T> : MessageBox where T : UIElement, new()
    {
        #region public

        /// <summary>
        /// Dependency property: the custom user control placed under the message content and
        /// ontop of the buttonbar.
        /// </summary>
        public static readonly DependencyProperty CustomControlProperty = DependencyProperty.Register(
            "CustomControl",
            typeof(T),
            typeof(GenericMessageBox<T>),
            new UIPropertyMetadata(
                null,
                new PropertyChangedCallback(OnCustomControlPropertyChanged)));

        /// <summary>
        /// Wrapper for the dependy propertie (setter and getter)
        /// </summary>
        public T CustomControl
        {
            // The stored value is typed T by the dependency property registration, so this cast
            // does not fail for values set through the setter.
            get { return (T)GetValue(CustomControlProperty); }
            set { SetValue(CustomControlProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GenericMessageBox()
        {
            // Setting the property runs OnCustomControlPropertyChanged, so InitCustomControl,
            // including any override, runs here inside the constructor, before any derived
            // constructor body.
            CustomControl = new T();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p">Message box parameters</param>
        protected GenericMessageBox(Par p) : base(p)
        {
            // As in the parameterless constructor, this assignment places the control through
            // InitCustomControl during construction.
            CustomControl = new T();;
        }

        /// <summary>
        /// Initiate the custom control: place it in content area.
        /// </summary>
        protected virtual void InitCustomControl()
        {
            // The property default is null, and null can also be assigned later, so there may be
            // nothing to place.
            if (CustomControl == null)
                return;

            // The control goes into the content area, under the message text and above the button
            // bar.
            dpContent.Children.Add(CustomControl);
        }

        /// <summary>
        /// Callback for the CustomControl dependency property changed event.
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="args">Arguments</param>
        private static void OnCustomControlPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as GenericMessageBox<T>).InitCustomControl();
        }
        /// <summary>
        /// Method to show the message box - without a message box caption and without any icon
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message)
            where U : GenericMessageBox<T>, new()
        {
            // These overloads fill in defaults and end in the six-argument overload: no icon, an
            // empty button label list, default button 1 and an empty caption.
            return Show<U>(owner, message, MessageBoxImage.None);
        }

        /// <summary>
        /// Method to show the message box - without a message box caption
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="image">The icon for the message box.</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, MessageBoxImage image)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, new List<string>(), image);
        }

        /// <summary>
        /// Method to show the message box - without a message box caption and without any icon
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, List<string> btnLabels)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, btnLabels, MessageBoxImage.None);
        }

        /// <summary>
        /// Method to show the message box - without a message box caption and without any icon
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, List<string> btnLabels, int defButton)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, btnLabels, MessageBoxImage.None, defButton);
        }

        /// <summary>
        /// Method to show the message box - without a message box caption
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="image">The icon for the message box.</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, List<string> btnLabels, MessageBoxImage image)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, btnLabels, image, 1);
        }

        /// <summary>
        /// Method to show the message box - without a message box caption
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="image">The icon for the message box.</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, List<string> btnLabels, MessageBoxImage image, int defButton)
            where U : GenericMessageBox<T>, new()
        {
            // With no caption given, the empty string is also what the caption lookup in the main
            // overload searches for.
            return Show<U>(owner, message, "", btnLabels, image, defButton);
        }

        /// <summary>
        /// Method to show the message box - without any icon.
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, caption, MessageBoxImage.None);
        }

        /// <summary>
        /// Method to show the message box
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption, MessageBoxImage image)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, caption, new List<string>(), image);
        }

        /// <summary>
        /// Method to show the message box - without any icon.
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption, List<string> btnLabels)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, caption, btnLabels, MessageBoxImage.None);
        }

        /// <summary>
        /// Method to show the message box - without any icon.
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption, List<string> btnLabels, int defButton)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, caption, btnLabels, MessageBoxImage.None, defButton);
        }

        /// <summary>
        /// Method to show the message box
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <param name="image">The icon for the message box.</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption, List<string> btnLabels, MessageBoxImage image)
            where U : GenericMessageBox<T>, new()
        {
            return Show<U>(owner, message, caption, btnLabels, image, 1);
        }

        /// <summary>
        /// Method to show the message box
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="owner">The owner window</param>
        /// <param name="message">The message string</param>
        /// <param name="caption">The message box caption</param>
        /// <param name="image">The icon for the message box.</param>
        /// <returns>The index number of the chosen button.</returns>
        public new static int Show<U>(object owner, string message, string caption, List<string> btnLabels, MessageBoxImage image, int defButton)
            where U : GenericMessageBox<T>, new()
        {
            // Preset so that the default button number is returned when nothing else sets Result
            // before the box closes, times out or its thread is aborted.
            Result = defButton;
            System.Timers.Timer timer = null;

            try
            {
                // A single static field holds the caption, so only one box at a time can be
                // tracked by its caption.
                MessageBox.currentMsgBoxCaption = caption; // find message box by caption!

                // 30000 ms is 30 seconds; when it elapses, MessageBox.OnCloseMessageBox is called
                // on a thread-pool thread.
                timer = new System.Timers.Timer(30000);  // Msgbox will timeout in thirty seconds
                timer.Elapsed += MessageBox.OnCloseMessageBox;
                timer.Enabled = true;

                // WPF windows need a single-threaded apartment, so the dialog runs on its own STA
                // thread while this caller blocks on Join.
                Thread StaThread = new Thread(ShowSTA<U>);
                StaThread.SetApartmentState(ApartmentState.STA);
                StaThread.Start(new Par(owner, caption, message, btnLabels, image, defButton));

                // The first wait of 5 s gives the window time to appear before its caption is
                // looked up; after that the thread is checked every 1 s.
                for (int waitInteval = 5000; ; waitInteval = 1000)
                {
                    // Join returns true if thread has exited
                    if (StaThread.Join(waitInteval))
                    {
                        // Thread has exited cleanly
                        break;
                    }
                    else
                    {
                        // the msgform has not shown or had been closed
                        if (MessageBox.FindWindowByCaption(IntPtr.Zero, MessageBox.currentMsgBoxCaption) == IntPtr.Zero)
                        {
                            // Kill the thread
                            StaThread.Abort();
                            // The thread was aborted because no window with the tracked caption
                            // exists, so the current Result is returned.
                            break;
                        }
                        // the msgform has not been closed
                        else
                        {
                            // wait 1 second and check again
                            continue;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Cleared so that a later lookup does not match the caption of this finished box.
                MessageBox.currentMsgBoxCaption = string.Empty;

                if (timer != null)
                {
                    // Stopped and disposed here so the timeout cannot fire after this call
                    // returns, while another box is showing.
                    timer.Enabled = false;
                    timer.Dispose();
                    timer = null;
                }
            }

            return Result;
        }

        /// <summary>
        /// Method to run the thread for the STA
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="p">Message box parameters</param>
        protected static void ShowSTA<U>(object p)
            where U : GenericMessageBox<T>, new()
        {
            try
            {
                // Exceptions on this thread are swallowed; the waiting caller then sees the thread
                // exit and returns Result.
                Window boxForm = CreateMessageBox<U>(p as Par);
                // These values are set before ShowDialog; a derived Loaded handler can still
                // change them once the window is shown.
                boxForm.SizeToContent = SizeToContent.WidthAndHeight;
                boxForm.WindowStyle = WindowStyle.None;
                // ShowDialog blocks this STA thread until the window closes, and that is what ends
                // the Join in Show.
                boxForm.ShowDialog();
            }
            catch
            {
            }
            finally
            {
                (p as Par).owner = null;
            }
        }

        /// <summary>
        /// Method to create the message box
        /// </summary>
        /// <typeparam name="U">A type from the SmartFrame.WPF.Controls.MessageBox derived type.</typeparam>
        /// <param name="p">Message box parameters</param>
        protected static U CreateMessageBox<U>(Par p) where U : GenericMessageBox<T>, new()
        {
            // U is built with its parameterless constructor and only then given its parameters by
            // Init.
            U boxForm = new U();
            boxForm.Init(p);
            return boxForm;
        }
        #endregion
    }
}
