/*
 * Text box that raises TextChangedWithWaitingTimes once typing pauses, using a Windows Forms timer
 * that is restarted on every text change.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms.Controls
{
  public class SearchTextBox : TextBox
  {
    public event EventHandler TextChangedWithWaitingTimes;
    /// <summary>
    /// this text box has a timer, it will wait for this time untill no change will be invoke the TextChanged Event
    /// </summary>
    private readonly int m_WaitMilliSecondsForTextChange = 500;
    private DateTime m_LastTextChangedTime = DateTime.MinValue;
    private readonly Timer timer;

    public SearchTextBox()
    {
      // A Windows Forms timer, so Tick runs on the UI thread. It starts disabled and only a text
      // change enables it.
      timer = new Timer();
      timer.Interval = m_WaitMilliSecondsForTextChange;
      timer.Tick += new System.EventHandler(OnTextChangedInTimer);
      timer.Enabled = false;
    }

    protected void OnTextChangedInTimer(Object sender, EventArgs e)
    {
      // Disabled before raising so the event fires once per pause rather than every 500 ms.
      ClearTimer();
      var textChanged = TextChangedWithWaitingTimes;
      if (textChanged != null) textChanged(this, EventArgs.Empty);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      // Turning the timer off and on restarts its interval. With keystrokes 200 ms apart, the
      // delayed event fires once, 500 ms after the last one. TextChanged itself is still raised at
      // once.
      if (TextChangedWithWaitingTimes != null)
      {
        ResetTimer();
      }
      base.OnTextChanged(e);
    }

    private void ResetTimer()
    {
      ClearTimer();
      timer.Enabled = true;
    }

    private void ClearTimer()
    {
      timer.Enabled = false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) timer.Dispose();
      base.Dispose(disposing);
    }
  }
}
