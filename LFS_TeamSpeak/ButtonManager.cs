using System;
using System.Collections.Generic;

using System.Collections;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Accumulates playing TeamSpeak users and posts LFS buttons for each.
  /// Removes LFS buttons for users no longer in TeamSpeak.
  /// </summary>
  ///<remarks>
  /// Maintains a Dictionary <TeamSpeak ID, LFSButton></ >
  class ButtonManager {
    /// <summary>
    /// Holds a reference to LFS controller to access button functions
    /// </summary>
    LFSController lfsc;
    /// <summary>
    /// Holds application configuration for button positions
    /// </summary>
    Configuration cfg;

    /// <summary>
    /// Holds a mapping between TeamSpeak IDs and LFSButtons.
    /// The LFS join respectively clickID are unique per connection, thus no copy
    /// </summary>
    Dictionary<int, LFSButton> ButtonMap;

    /// <summary>
    /// Initializes a ButtonManager object, generating the
    /// player button dictionary (Key: TeamSpeak ID, Value; LFSButton ID)
    /// </summary>
    /// <param name="LFSControl">reference to the LFSController</param>
    /// <param name="config">reference to the configuration object</param>
    public ButtonManager (ref LFSController LFSControl, Configuration config) {
      lfsc = LFSControl;
      cfg = config;
      ButtonMap = new Dictionary<int, LFSButton>();
    }

    /// <summary>
    /// Purges all buttons from LFS, and removes buttons from the accumulator
    /// </summary>
    public void DeleteAll () {
      lfsc.ClearButtons();
      ButtonMap.Clear();
    }

    /// <summary>
    /// Removes a LFSButton for <playerID> (Key) from LFS, if no longer in TeamSpeak.
    /// </summary>
    /// <param name="key">ID of the button (Key of ButtonMap)</param>
    private void DeleteButton (int key) {
      // The entry is removed even if the delete packet could not be sent, since no later
      // departure list names that ID again, and the ID may come back as a new speaker.
      if (ButtonMap.ContainsKey (key)) {
        lfsc.ClearButton (ButtonMap[key].clickID);
        ButtonMap.Remove (key);
      }
    }

    /// <summary>
    /// Generates a new LFSButton for <playerID> (Key) to be posted in LFS.
    /// If not yet in TeamSpeak.
    /// </summary>
    /// <param name="playerID">ID of the button (Key of ButtonMap)</param>
    /// <param name="btn">LFSButton as produced by Display()</param>
    private void AddButton (int playerID, LFSButton btn) {
      // The button is recorded only after LFS accepted the packet, so a failed send frees its
      // click ID for reuse.
      if (lfsc.AddButton (btn)) {
        ButtonMap.Add (playerID, btn);
      }
    }

    /// <summary>
    /// Calculates the position of the next button to draw.
    /// </summary>
    /// <param name="x">x of the button to define (out)</param>
    /// <param name="y">y of the button to define (out)</param>
    private void FindNextButtonPos (out int x, out int y) {
      x = cfg.ButtonPositions.xFirst;
      y = cfg.ButtonPositions.yFirst;

      // find x first
      // cannot mimic Java here, lacking Comparators or polymorphism
      Dictionary<int, LFSButton>.ValueCollection coll = ButtonMap.Values;
      // The sign of xOffset picks the growth direction, and with it whether xLimit is an upper
      // (right) or lower (left) bound.
      switch (cfg.ButtonPositions.xOffset >= 0) {
        case true:                        // go right
          foreach (LFSButton btn in coll) {
            // x moves one offset past the furthest existing button. Example: xFirst 10, buttons at
            // l=10 and 30, offset 20 gives x=50.
            if (btn.l >= x) { x = btn.l + cfg.ButtonPositions.xOffset; }
          }
          // -1 means there is no room left; Display then adds nothing this round.
          if (x + cfg.ButtonPositions.Width > cfg.ButtonPositions.xLimit) { x = -1; }
          break;
        case false:                       // go left
          foreach (LFSButton btn in coll) {
            if (btn.l <= x) { x = btn.l + cfg.ButtonPositions.xOffset; }
          }
          if (x < cfg.ButtonPositions.xLimit) { x = -1; }
          break;
      }

      // find y
      switch (cfg.ButtonPositions.yOffset >= 0) {
        case true:                        // go down
          foreach (LFSButton btn in coll) {
            if (btn.t >= y) { y = btn.t + cfg.ButtonPositions.yOffset; }
          }
          // This early return is skipped on the upward branch, which falls through to the end of
          // the method anyway.
          if (y + cfg.ButtonPositions.Height > cfg.ButtonPositions.yLimit) { y = -1;  return; }
          break;
        case false:                       // go up
          foreach (LFSButton btn in coll) {
            if (btn.t <= y) { y = btn.t + cfg.ButtonPositions.yOffset; }
          }
          if (y < cfg.ButtonPositions.yLimit) { y = -1; }
          break;
      }

    }

    /// <summary>
    /// Finds a free button identifer for LFS
    /// </summary>
    /// <returns>the first free, valid button ID</returns>
    private int[] GetButtonIDs () {
      int[] ids = new int[ButtonMap.Count];
      int i = 0;
      foreach (KeyValuePair<int, LFSButton> btn in ButtonMap) {
        ids[i++] = btn.Value.clickID;
      }
      return ids;
    }
    /// <summary>
    /// Finds a free button identifer for LFS
    /// </summary>
    /// <remarks>
    /// Returns -1 if the maximum number of buttons is reached.
    /// </remarks>
    /// <returns>the first free, valid button ID</returns>
    private int FindNextButtonID () {
      // The search is linear over the IDs in use, which is fine because MaxNumberButtons is small.
      ArrayList btns = new ArrayList (GetButtonIDs ());
      // The IDs tried are FirstButtonID up to FirstButtonID+MaxNumberButtons-1. Example: 10 and 5
      // give IDs 10 to 14.
      for (int i = cfg.ButtonOptions.FirstButtonID;
           i < cfg.ButtonOptions.FirstButtonID + cfg.ButtonOptions.MaxNumberButtons;
           i++) {
        if (! btns.Contains(i)) {
          return i;
        }
      }
      return -1;
    }
  
    /// <summary>
    /// Updates the ButtonMap automagically to new players,
    /// and deletes buttons for players having left TeamSpeak.
    /// </summary>
    /// <param name="players">current player data</param>
    /// <param name="sl">updated SpeakerList</param>
    public void Display (TSWrapper.TSRemote.TtsrPlayerInfo[] players, SpeakerList sl) {

      // delete buttons for anybody gone
      foreach (int id in sl.idSpeakersGone) {
        // Departures are removed first so their positions and click IDs are free before new
        // buttons are placed.
        DeleteButton (id);
      }

      // find new coords for the next button
      int X, Y, id_next;
      FindNextButtonPos (out X, out Y);
      // If there is no room, nobody new gets a button and those IDs are never offered again, since
      // SpeakerList already counts them as old.
      if (X == -1 || Y == -1) { return; }

      foreach (TSWrapper.TSRemote.TtsrPlayerInfo player in players) {
        // The next free ID is looked up again for each player because AddButton has just used one.
        if ( (id_next = FindNextButtonID ()) == -1) { break; }
        if (sl.idSpeakersNew.Contains (player.PlayerID)) {
          // Positions and IDs are cast to byte; the limits keep X and Y within them. The next
          // position is looked up again, so that a later button stays within the limits too.
          AddButton (player.PlayerID, new LFSButton ((byte) id_next, (byte)X, (byte)Y, cfg.ButtonPositions.Width, cfg.ButtonPositions.Height,
                                                     cfg.SpeakerButtonStyle.Style, player.NickName));
          FindNextButtonPos (out X, out Y);
          if (X == -1 || Y == -1) { break; }
        }
      }
    } // end Display

  } // end class ButtonManager
}
