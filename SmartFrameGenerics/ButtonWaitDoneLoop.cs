/*
 * Temporarily replaces a WPF button's content with a first message and then a second one, using a
 * background thread that polls a flag, and finally restores the original text and re-enables the
 * button. Constructing the object starts the thread at once. The first message stays until Done
 * has been called and its minimum time has passed. The second message then shows for its own time,
 * and a shared one-minute deadline ends either wait even without Done.
 */
using System;
using System.Threading;
using System.Windows.Controls;

namespace SmartFrame.Generic
{
  public class ButtonWaitDoneLoop
  {
    private delegate void SetMsg(string msg, bool isEnabled);
    private string firstMsg;
    private string secondMsg;
    private int firstMsgDisplayTime;
    private int secondMsgDisplayTime;
    private string originalMsg;
    private Button button;
    public ButtonWaitDoneLoop(
      Button btn,
      string a,
      int aTime,
      string b,
      int bTime)
    {
      this.button = btn;
      // With a null button the loop counts as finished and no thread is started.
      this.done = this.button == null;
      if (this.done)
        return;
      this.firstMsg = a;
      this.firstMsgDisplayTime = aTime;
      this.secondMsg = b;
      this.secondMsgDisplayTime = bTime;
      this.done = false;
      // Content that is not a string is stored as null, so the button is later restored with null
      // content.
      this.originalMsg = this.button.Content as string;
      this.button.Content = this.firstMsg;
      this.runMonitor();
    }

    public void Done()
    {
      this.done = true;
    }

    private bool done { get; set; }

    public void setMsg(string msg, bool isEnabled)
    {
      this.button.IsEnabled = isEnabled;
      this.button.Content = msg;
    }

    private void runMonitor()
    {
      new Thread(() =>
      {
        DateTime deadline = DateTime.Now.AddMinutes(1.0);
        DateTime firstMsgEnd = DateTime.Now.AddMilliseconds(this.firstMsgDisplayTime);
        Thread.CurrentThread.IsBackground = true;
        // Each button update goes through the button's Dispatcher, because this code runs on the
        // background thread.
        this.button.Dispatcher.Invoke(new SetMsg(this.setMsg), this.firstMsg, false);
        while (!this.done || firstMsgEnd > DateTime.Now)
        {
          Thread.Sleep(100);
          if (deadline < DateTime.Now)
            break;
        }
        DateTime secondMsgEnd = DateTime.Now.AddMilliseconds(this.secondMsgDisplayTime);
        this.button.Dispatcher.Invoke(new SetMsg(this.setMsg), this.secondMsg, false);
        // Done is already set on the normal path, so this loop only waits out the second display
        // time.
        while (!this.done || secondMsgEnd > DateTime.Now)
        {
          Thread.Sleep(50);
          if (deadline < DateTime.Now)
            break;
        }
        this.button.Dispatcher.Invoke(new SetMsg(this.setMsg), this.originalMsg, true);
      }).Start();
    }
  }
}
