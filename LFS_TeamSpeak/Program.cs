using System;
using System.Windows.Forms;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Main class, read the configuration file and initialize all
  /// modules (application objects). Initialize timers for all objects.
  /// </summary>
  static class Program {
    /// <summary>
    /// Main method
    /// </summary>
    [STAThread]
    static void Main () {
      // Write a default configuration file where there is none yet, then read it back
      Configuration cfg = new Configuration ();
      // config.xml thus always exists before it is read, and the edits a user made to it are kept.
      if (!System.IO.File.Exists ("config.xml")) { Configuration.Serialize ("config.xml", cfg); }
      try {
        cfg = Configuration.Deserialize ("config.xml");    // Read the configuration
      } catch (InvalidOperationException) {
        // A malformed config.xml is left as it is, and the defaults are used
      }

      // Initialize user interface, LFS and TeamSpeak connections
      Application.EnableVisualStyles ();
      Application.SetCompatibleTextRenderingDefault (false);

      // Initialize all variables
      MainWnd wnd = new MainWnd ();
      // The window is built first because LFSController and TeamSpeakStatus report status to it.
      LFSController lfsc = new LFSController (ref wnd, cfg);
      StatusTimer InSimTimerConnect = new StatusTimer (ref lfsc);
      StatusTimer InSimTimerStatus = new StatusTimer (ref lfsc, false);
      // The timers are attached before the connect timer starts, so the callbacks can reach them.
      lfsc.AttachTimers (ref InSimTimerConnect, ref InSimTimerStatus);
      // The first connect attempt runs 5 s after start and then every 5 s while the socket is
      // down.
      InSimTimerConnect.Start (5000, 5000);

      // Generate Managers
      ButtonManager bManager = new ButtonManager (ref lfsc, cfg);
      AnnouncementManager aManager = new AnnouncementManager (ref lfsc, cfg);
      TeamSpeakStatus tss = new TeamSpeakStatus (ref wnd, ref bManager, ref aManager, cfg);
      StatusTimer TeamSpeakTimerStatus = new StatusTimer (ref tss);

      // Set initial StatusBox entries
      TSWrapper.TSRemote.TtsrUserInfo me = TSWrapper.TSRemote.UserInfo;
      wnd.TSPlayerFound (me.Player.NickName.Length > 0, me.Player.NickName);

      // Attach and run timers
      tss.AttachTimer (ref TeamSpeakTimerStatus);
      // TeamSpeak is polled every 100 ms after 1 s, and a keep-alive is sent to LFS every 4 s.
      TeamSpeakTimerStatus.Start (1000, 100);
      InSimTimerStatus.Start (4000, 4000);

      // run application
      Application.Run (wnd);
    } // end Main

  } // end Program
} // end namespace
