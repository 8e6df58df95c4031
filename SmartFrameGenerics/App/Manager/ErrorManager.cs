/*
 * Collects error reports from anywhere in the program, turns them into text, writes them to
 * LogManager and, when allowed, shows them in a message box. The static Warning, Error and
 * Exception helpers all report through the single Instance. Exception paths build their text with
 * Exception2Message and GetFrameIndex, then reach one of the two HandleMessage overloads, either
 * directly or through HandleError. The instance's lock, CurrentLevel, IsActive and the static
 * IsHeadless decide together whether a box appears. A StopError report shows its box regardless of
 * IsActive and CurrentLevel unless headless, and if it came through HandleError the process then
 * ends.
 */
using SmartFrame.Generic.Properties;
using System;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using MsgBoxUIIcon = System.Windows.MessageBoxImage;

namespace SmartFrame.App.Manager
{
    public class ErrorManager
    {
        #region Member
        /// <summary>
        /// The signature matches MessageBox.Show, so MessageBoxOutput starts as that method.
        /// Assigning another target reroutes the non-StopError boxes only, because StopError boxes
        /// call MessageBox.Show directly.
        /// </summary>
        public delegate DialogResult ShowMessage(string message, string caption, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon);
        public ShowMessage MessageBoxOutput = MessageBox.Show;

        /// <summary>
        /// Created by the Instance getter on first access; every static helper in this class
        /// reports through it.
        /// </summary>
        private static ErrorManager instance;

        /// <summary>
        /// Only the two HandleException overloads that build text take this lock, so concurrent
        /// exception reports are formatted, logged and shown one after another. The static Warning
        /// and Error string helpers do not take it.
        /// </summary>
        private object errorManagerLock = new object();
        /// <summary>
        /// Threshold for boxes other than StopError: HandleMessage shows them only when their level
        /// compares greater than or equal to this value.
        /// </summary>
        private SwitchLevel currentLevel = SwitchLevel.Error;
        #endregion Member
        #region Properties
        public static ErrorManager Instance
        {
            get { if (instance == null) instance = new ErrorManager(); return instance; }
        }
        
        /// <summary>
        /// When true, no message box of any level is shown, StopError included. Logging, the
        /// HandledError event and the exit after a StopError through HandleError still happen.
        /// </summary>
        public static bool IsHeadless { get; set; }

        public SwitchLevel CurrentLevel
        {
            get { return currentLevel; }
            // Keeps the log at least as permissive as the box threshold: if the new value compares
            // below LogFileOutput.CurrentLevel, the log level is lowered to it. It is never raised
            // here.
            set
            {
                currentLevel = value;
                if (currentLevel < LogFileOutput.CurrentLevel)
                {
                    LogFileOutput.CurrentLevel = currentLevel;
                }
            }
        }

        /// <summary>
        /// Gate for boxes other than StopError. As an unset auto-property it starts false, so until
        /// it is set only StopError boxes appear.
        /// </summary>
        public bool IsActive { get; set; }
        #endregion Properties
        #region Methoden
        /// <summary>
        /// The short overloads pass an empty custom message to the four-argument version, and those
        /// without the flag include the additional information.
        /// </summary>
        public void HandleException(Exception exception, SwitchLevel exceptionLevel, bool showAdditionalInformation)
        {
            HandleException(string.Empty, exception, exceptionLevel, showAdditionalInformation);
        }

        public void HandleException(Exception exception)
        {
            HandleException(string.Empty, exception, SwitchLevel.Error, true);
        }

        public void HandleException(Exception exception, SwitchLevel exceptionLevel)
        {
            HandleException(string.Empty, exception, exceptionLevel, true);
        }

        /// <summary>
        /// Main exception path: the level may be raised to StopError, the optional custom text is
        /// put in front of the Exception2Message output, and HandleError then logs, shows and, for
        /// StopError, ends the process. Any exception thrown while doing this, including the one a
        /// null exception causes at GetType, is caught, and only its message is logged at the level
        /// then in effect.
        /// </summary>
        public void HandleException(string customMessage, Exception exception, SwitchLevel exceptionLevel, bool showAdditionalInformation = true)
        {
            lock (errorManagerLock)
            {
                try
                {
                    // The type comparison is exact, so only an OutOfMemoryException itself is
                    // escalated to StopError, not types derived from it.
                    if(exception.GetType() == typeof(OutOfMemoryException))
                    {
                        exceptionLevel = SwitchLevel.StopError;
                    }
                    StackTrace trace = new StackTrace(exception, fNeedFileInfo: true);

                    // With customMessage "Save failed" the text starts with "Save failed", two
                    // spaces and two line breaks, then the exception text. An empty or null custom
                    // message adds nothing.
                    string customMessageText = (!string.IsNullOrEmpty(customMessage)) ? (customMessage + "  \n\n") : string.Empty;
                    customMessageText += Exception2Message(exception, showAdditionalInformation);
                    HandleError(customMessageText, exceptionLevel);
                }
                catch (Exception exc)
                {
                    LogManager.Instance.AddLogEntry("Error creating Exception message: \n" + exc.Message, exceptionLevel);
                }
            }
        }

        /// <summary>
        /// Resource-text variant: the exception text becomes the info appended under the localized
        /// message. It calls the resource HandleMessage directly rather than HandleError, so a
        /// StopError here, including one raised for OutOfMemoryException, shows its box but does
        /// not end the process.
        /// </summary>
        public void HandleException(Exception exception, SwitchLevel exceptionLevel, bool showAdditionalInformation, ResourceManager rm, string FormatName, params object[] parameter)
        {
            lock (errorManagerLock)
            {
                try
                {
                    var messageLevel = exception.GetType() == typeof(OutOfMemoryException) ? SwitchLevel.StopError : exceptionLevel;

                    var message = Exception2Message(exception, showAdditionalInformation);
                    HandleMessage(messageLevel, message, rm, FormatName, parameter);
                }
                catch (Exception exc)
                {
                    LogManager.Instance.AddLogEntry("Error creating Exception message: \n" + exc.Message, exceptionLevel);
                }
            }
        }

        /// <summary>
        /// Builds the text shown for an exception. It always includes the message line. With
        /// showAdditionalInformation it adds the inner exception's message line (empty when there
        /// is none) plus either the first source location found or the IL block from GetFrameIndex.
        /// </summary>
        public string Exception2Message(Exception exception, bool showAdditionalInformation = true)
        {
            StackTrace trace = new StackTrace(exception, fNeedFileInfo: true);

            string exceptionTextMessage = string.Empty;

            string innerExceptionTextMessage = exception?.InnerException?.Message ?? string.Empty;

            // Receives the index of the first frame that has a line number, while the
            // StringBuilder collects the IL description of the frames before it.
            int frameIndex = 0;
            StringBuilder exceptionILData = new StringBuilder();
            bool bILPointer = GetFrameIndex(trace, ref frameIndex, ref exceptionILData);

            exceptionTextMessage += exception.Message + "  \n";

            if (showAdditionalInformation)
            {
                exceptionTextMessage += innerExceptionTextMessage + "  \n";

                // Puts the text so far in front of the IL block. The block is only used in the
                // branch without line information, where it is appended after that same text, so
                // the message and inner lines appear twice, the second time just before the
                // opening tag.
                exceptionILData.Insert(0, exceptionTextMessage);

                if (bILPointer)
                {
                    exceptionTextMessage += ("Method: " + trace.GetFrame(frameIndex).GetMethod().Name + "  \n");
                    exceptionTextMessage += ("File: " + trace.GetFrame(frameIndex).GetFileName() + "  \n");
                    exceptionTextMessage += ("Line: " + trace.GetFrame(frameIndex).GetFileLineNumber());
                }
                else
                {
                    exceptionTextMessage += exceptionILData.ToString();
                }
            }

            return exceptionTextMessage;
        }



        /// <summary>
        /// Durchsucht ein StackTrace nach dem ersten Frame mit Zeileninformation und gibt zurück, ob ein solcher gefunden wurde.
        /// Im frameIndex wird der Index dieses Frames zurückgegeben.
        /// Frames ohne Zeileninformation werden als IL-Daten in sb geschrieben.
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="frameIndex"></param>
        /// <param name="sb"></param>
        /// <returns></returns>
        private bool GetFrameIndex(StackTrace trace, ref int frameIndex, ref StringBuilder sb)
        {
            // An empty trace returns false before any tag is written, so the IL block stays empty
            // and only the message lines are returned.
            if (0 >= trace.FrameCount)
                return false;

            frameIndex = 0;

            // The closing tag is only written when no frame has line info. On a true return the
            // block is not used by Exception2Message.
            sb.Append("<ILExceptionData>\r\n");
            foreach (StackFrame frame in trace.GetFrames())
            {
                if ((frame.GetFileLineNumber() > 0))
                {
                    return true;
                }
                else
                {
                    // The placeholders are filled out of argument order: {0} method name, {1} IL
                    // offset, {2} module, {3} full name of the reflected type, {4} full signature,
                    // {5} metadata token in hex.
                    sb.Append(string.Format("  <Point module='{2}' classFull='{3}' methodName='{0}' methodSignature='{4}' methodToken='{5}' ILOffset='{1}' />\r\n", frame.GetMethod().Name,
                                            frame.GetILOffset(),
                                            frame.GetMethod().Module,
                                            frame.GetMethod().ReflectedType.FullName, 
                                            frame.GetMethod().ToString(), 
                                            GetILHexLookup(frame.GetMethod().MetadataToken)));
                    frameIndex++;
                }
            }
            sb.Append("</ILExceptionData>\r\n");
            return false;
        }

        /// <summary>
        /// Formats the value as lowercase hex without padding; a metadata token of 100663297 gives
        /// "0x6000001".
        /// </summary>
        private string GetILHexLookup(int intILOffsetDec)
        {
            return "0x" + intILOffsetDec.ToString("X").ToLower();
        }

        /// <summary>
        /// Raised at the start of both HandleMessage overloads, before logging, on whatever thread
        /// reported the error.
        /// </summary>
        public event EventHandler HandledError;

        public void RaiseHandledError()
        {
            if (HandledError != null)
                HandledError(this, new EventArgs());
        }

        /// <summary>
        /// The finally block ends the process with exit code 0 for StopError once the message is
        /// logged and any box is closed, even if HandleMessage were to throw.
        /// </summary>
        public void HandleError(string message, SwitchLevel errorLevel = SwitchLevel.Error)
        {
            try
            {
                HandleMessage(message, errorLevel);
            }
            finally
            {
                if (SwitchLevel.StopError == errorLevel)
                    Environment.Exit(0);
            }
        }

        /// <summary>
        /// Every string report ends here: the event is raised, the full text is logged, and only
        /// the box text is cropped. All exceptions are swallowed, so reporting does not throw back
        /// to the caller.
        /// </summary>
        private void HandleMessage(string message, SwitchLevel errorLevel)
        {
            try
            {
                RaiseHandledError();
                LogManager.Instance.AddLogEntry(message, errorLevel);

                string msg_crop = message;
                // Example: a 6000-character message is shown as its first 5000 characters plus
                // "...", 5003 characters in all, while the log keeps the full text.
                if(message.Length > 5000)
                {
                    msg_crop = message.Substring(0, Math.Min(message.Length, 5000));
                    msg_crop += "...";
                }

                if (!IsHeadless)
                {
                    // StopError boxes ignore IsActive and CurrentLevel and run synchronously on
                    // the calling thread, so the exit in HandleError waits until the user closes
                    // them.
                    if (SwitchLevel.StopError == errorLevel)
                    {
                        MessageBox.Show(msg_crop, GetCaption(errorLevel),
                            MessageBoxButtons.OK,
                            GetIcon(errorLevel));
                    }
                    else if (IsActive)
                    {
                        if (errorLevel >= CurrentLevel)
                        {
                            // Other levels go through MessageBoxOutput and may be posted to the
                            // main window's thread, in which case this call returns before the box
                            // is closed.
                            ShowOnMainWindow(() => MessageBoxOutput(msg_crop, GetCaption(errorLevel), MessageBoxButtons.OK,
                                GetIcon(errorLevel)));
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// A box asked for on another thread is handed to the thread of the program's first form
        /// (the main window) and the caller goes on: under Mono a box shown on a worker thread takes
        /// the window's events and the main window freezes.
        /// </summary>
        private static void ShowOnMainWindow(Action show)
        {
            // With no open form, with a form whose handle does not exist yet, or when already on
            // that form's thread, the box runs synchronously here. The DialogResult is discarded
            // in either case.
            Form uiForm = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (uiForm != null && uiForm.IsHandleCreated && uiForm.InvokeRequired)
            {
                uiForm.BeginInvoke(show);
                return;
            }
            show();
        }

        /// <summary>
        /// LogManager receives the resource reference, format name and parameters, while the box
        /// text comes from OutputLanguageManager for the pop-up channel, with info added after a
        /// blank line when it is not blank. Cropping, box rules and exception swallowing match the
        /// string overload.
        /// </summary>
        private void HandleMessage(SwitchLevel errorLevel, string info, ResourceManager rm, string FormatName, params object[] parameter)
        {
            try
            {
                RaiseHandledError();
                LogManager.Instance.AddLogEntry(errorLevel, DateTime.Now, false, info, rm, FormatName, parameter);
                var message = OutputLanguageManager.GetString(OutputChannel.PopUpMessage, rm, FormatName, parameter);
                if (!string.IsNullOrWhiteSpace(info))
                    message += "  \n\n" + info;

                string msg_crop = message;
                if (message.Length > 5000)
                {
                    msg_crop = message.Substring(0, Math.Min(message.Length, 5000));
                    msg_crop += "...";
                }

                if (!IsHeadless)
                {
                    if (SwitchLevel.StopError == errorLevel)
                    {
                        MessageBox.Show(msg_crop, GetCaption(errorLevel),
                            MessageBoxButtons.OK,
                            GetIcon(errorLevel));
                    }
                    else if (IsActive)
                    {
                        if (errorLevel >= CurrentLevel)
                        {
                            ShowOnMainWindow(() => MessageBoxOutput(msg_crop, GetCaption(errorLevel), MessageBoxButtons.OK,
                                GetIcon(errorLevel)));
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// To only inform the user like a warning.
        /// </summary>
        /// <param name="message">a nice and descriptive warning message</param>
        public static void Warning(string message)
        {
            Instance.HandleMessage(message, SwitchLevel.Warning);
        }

        /// <summary>
        /// To only inform the user like a warning.
        /// </summary>
        /// <param name="message">a nice and descriptive warning message</param>
        public static void Warning(string message, SwitchLevel level)
        {
            // Warnings go straight to HandleMessage, so even a StopError level passed here shows
            // its box but does not end the process.
            Instance.HandleMessage(message, level);
        }

        /// <summary>
        /// To inform the user that an error has happened, but the application can continue to work.
        /// </summary>
        /// <param name="message">a nice and descriptive error message</param>
        public static void Error(string message)
        {
            // Goes straight to HandleMessage at Error level; no exit is possible here.
            Instance.HandleMessage(message, SwitchLevel.Error);
        }

        /// <summary>
        /// To inform the user that an error has happened, that should stop the application.
        /// </summary>
        /// <param name="message">a nice and descriptive error message</param>
        public static void Error(string message, SwitchLevel level)
        {
            // Unlike the other string helpers, this goes through HandleError, so passing StopError
            // ends the process after the box.
            Instance.HandleError(message, level);
        }

        public static void Exception(Exception e)
        {
            // The Exception helpers use the four-argument HandleException with additional
            // information on, so they take the lock, and a StopError level exits.
            Instance.HandleException(string.Empty, e, SwitchLevel.Error);
        }

        public static void Exception(Exception e, string message)
        {
            Instance.HandleException(message, e, SwitchLevel.Error);
        }

        public static void Exception(Exception e, SwitchLevel level)
        {
            Instance.HandleException(string.Empty, e, level);
        }

        public static void Exception(Exception e, string message, SwitchLevel level)
        {
            Instance.HandleException(message, e, level);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member: called from Save with no argument, it
        /// reports "Function: &lt;Save&gt; not implemented yet" at Error level.
        /// </summary>
        public static void NotImplemented([CallerMemberName] string caller = null)
        {
            Instance.HandleError(
                string.Format("Function: <{0}> not implemented yet", caller), SwitchLevel.Error);
        }

        /// <summary>
        /// To only inform the user like a warning.
        /// </summary>
        public static void Warning(ResourceManager rm, string FormatName, params object[] parameter)
        {
            // The resource helpers pass null info, so the box holds only the localized text.
            Instance.HandleMessage(SwitchLevel.Warning, null, rm, FormatName, parameter);
        }

        /// <summary>
        /// To only inform the user like a warning.
        /// </summary>
        public static void Warning(SwitchLevel level, ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.HandleMessage(level, null, rm, FormatName, parameter);
        }

        /// <summary>
        /// To inform the user that an error has happened, but the application can continue to work.
        /// </summary>
        public static void Error(ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.HandleMessage(SwitchLevel.Error, null, rm, FormatName, parameter);
        }

        /// <summary>
        /// To inform the user that an error of the given level has happened.
        /// </summary>
        public static void Error(SwitchLevel level, ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.HandleMessage(level, null, rm, FormatName, parameter);
        }

        public static void Exception(Exception e, ResourceManager rm, string FormatName, params object[] parameter)
        {
            // Passes additional information as true, and as a resource path it does not exit even
            // when the level is StopError.
            Instance.HandleException(e, SwitchLevel.Error, true, rm, FormatName, parameter);
        }

        public static void Exception(SwitchLevel level, Exception e, ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.HandleException(e, level, true, rm, FormatName, parameter);
        }

        /// <summary>
        /// StopError and Error share the hand icon, and any value without a case falls back to the
        /// question icon.
        /// </summary>
        private MessageBoxIcon GetIcon(SwitchLevel exceptionLevel)
        {
            switch (exceptionLevel)
            {
                case SwitchLevel.Off:
                    return MessageBoxIcon.None;

                case SwitchLevel.StopError:
                    return MessageBoxIcon.Hand;

                case SwitchLevel.Error:
                    return MessageBoxIcon.Hand;

                case SwitchLevel.Warning:
                    return MessageBoxIcon.Exclamation;

                case SwitchLevel.Info:
                    return MessageBoxIcon.Asterisk;

                case SwitchLevel.Verbose:
                    return MessageBoxIcon.Question;
            }
            return MessageBoxIcon.Question;
        }

        /// <summary>
        /// Same mapping as GetIcon, for the WPF MessageBoxImage type under its alias.
        /// </summary>
        private MsgBoxUIIcon GetImage(SwitchLevel exceptionLevel)
        {
            switch (exceptionLevel)
            {
                case SwitchLevel.Off:
                    return MsgBoxUIIcon.None;

                case SwitchLevel.StopError:
                    return MsgBoxUIIcon.Hand;

                case SwitchLevel.Error:
                    return MsgBoxUIIcon.Hand;

                case SwitchLevel.Warning:
                    return MsgBoxUIIcon.Exclamation;

                case SwitchLevel.Info:
                    return MsgBoxUIIcon.Asterisk;

                case SwitchLevel.Verbose:
                    return MsgBoxUIIcon.Question;
            }
            return MsgBoxUIIcon.Question;
        }

        /// <summary>
        /// Captions come from the resource strings; Off and any value without a case give an empty
        /// caption.
        /// </summary>
        public static string GetCaption(SwitchLevel exceptionLevel)
        {
            switch (exceptionLevel)
            {
                case SwitchLevel.StopError:
                    return Resources.caption_StopError;

                case SwitchLevel.Error:
                    return Resources.caption_Error;

                case SwitchLevel.Warning:
                    return Resources.caption_Warning;

                case SwitchLevel.Info:
                    return Resources.caption_Info;

                case SwitchLevel.Verbose:
                    return Resources.caption_Verbose;
            }
            return string.Empty;
        }
        #endregion Methoden
    }

    /// <summary>
    /// Exception carrying only a message; ErrorManager formats it like any other exception.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message) { }
    }
}
