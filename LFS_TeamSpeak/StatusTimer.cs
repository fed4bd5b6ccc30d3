using System.Threading;

namespace LFS_TeamSpeak {
  /// <summary>
  /// StatusTimer provides a wrapper for a timer that can be reset
  /// </summary>
  class StatusTimer {
    /// <summary>
    /// Holds the method which should be called when the timer is fired
    /// </summary>
    TimerCallback timerDelegate;
    /// <summary>
    /// Holds the timer itself
    /// </summary>
    Timer stateTimer;

    /// <summary>
    /// Holds the dueTime passed to the constructor
    /// </summary>
    int due;
    /// <summary>
    /// Holds the period passed to the constructor
    /// </summary>
    int per;

    /// <summary>
    /// Generates an instance with a reference to a callback function for TeamSpeakStatus
    /// </summary>
    /// <remarks>
    /// Needs to be explicitly started with StatusTimer.Start(x)
    /// </remarks>
    /// <param name="tss">reference to a TeamSpeakStatus object</param>
    public StatusTimer (ref TeamSpeakStatus tss) {
      // The callback runs on a thread-pool thread, so tss.GetTSInfo must not touch UI controls
      // directly.
      timerDelegate = tss.GetTSInfo;
    }

    /// <summary>
    /// Generates an instance with a reference to a callback function for LFSController (TCP connection)
    /// </summary>
    /// <remarks>
    /// Needs to be explicitly started with StatusTimer.Start(x)
    /// </remarks>
    /// <param name="lfsc">reference to a LFSController object</param>
    public StatusTimer (ref LFSController lfsc) {
      timerDelegate = lfsc.TimerCallbackConnect;
    }

    /// <summary>
    /// Generates an instance with a reference to a callback function for LFSController (plain TCP status packet)
    /// </summary>
    /// <remarks>
    /// Needs to be explicitly started with StatusTimer.Start(x)
    /// </remarks>
    /// <param name="lfsc">reference to a LFSController object</param>
    public StatusTimer (ref LFSController lfsc, bool dummy) {
      timerDelegate = lfsc.TimerCallbackStatus;
    }

    /// <summary>
    /// Starts the timer TW, executes the callback function due x ms after call.
    /// Executes the callback method with period y ms afterwards
    /// </summary>
    /// <param name="dueTime">initial delay in ms</param>
    /// <param name="Period">period in ms (i.e. for the message)</param>
    public void Start (int dueTime, int Period) {
      // Due time and period are both kept so Restart can rearm the timer later without the caller
      // passing them again.
      due = dueTime;
      per = Period;
      // A new System.Threading.Timer is made on every call and the old one is not disposed, so
      // calling Start twice leaves two timers firing the same callback.
      stateTimer = new Timer(timerDelegate, null, due, per);
    }

    /// <summary>
    /// Cease execution of the timer TW
    /// </summary>
    public void Pause () {
      // Timeout.Infinite for both due time and period stops further callbacks but keeps the
      // timer so Restart can resume it.
      stateTimer.Change (Timeout.Infinite, Timeout.Infinite);
    }
    /// <summary>
    /// Cease execution of the timer TW (overload: bool)
    /// </summary>
    /// <param name="ok">pause timer if ok==true</param>
    public void Pause (bool ok) {
      if (!ok) { return  ; }
      Pause ();
    }

    /// <summary>
    /// Resets the parameters passed with Start(x,y), and restarts the timer
    /// with the same parameters
    /// </summary>
    public void Restart () {
      // The saved period is used as the first delay too, so after a restart the first callback
      // comes one full period later, not after the original due time.
      stateTimer.Change (per, per);
    }
    /// <summary>
    /// Resets the parameters passed with Start(x,y), and restarts the timer
    /// with the same parameters (overload: bool)
    /// </summary>
    /// <param name="ok">restart timer if ok==true</param>
    public void Restart (bool ok) {
      if (!ok) { return; }
      Restart ();
    }


  }
}
