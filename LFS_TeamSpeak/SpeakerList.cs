using System.Collections;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Stores lists of player IDs to produce button updates
  /// sent to LFS. Used to generate buttons for each new player
  /// and throw away those for missing players.
  /// </summary>
  class SpeakerList {
    /// <summary>
    /// All three lists are replaced rather than changed in place by Update and Clear, so any
    /// reference kept by a caller becomes stale.
    /// </summary>
    public ArrayList idSpeakersOld,
                     idSpeakersNew,
                     idSpeakersGone;

    /// <summary>
    /// Constructor
    /// </summary>
    public SpeakerList () {
      // They start empty, so on the first Update every current speaker counts as new and none as
      // gone.
      idSpeakersOld = new ArrayList ();
      idSpeakersNew = new ArrayList ();
      idSpeakersGone = new ArrayList ();
    }

    /// <summary>
    /// Updates the SpeakerList information according to TeamSpeak players,
    /// the old speaker list and whether to include this user in the buttons.
    /// </summary>
    /// <param name="me">TeamSpeak connection status info</param>
    /// <param name="players">array of TeamSpeak players</param>
    /// <param name="idSpeakers">array of corresponding IDs for these users</param>
    /// <param name="DrawMe">Whether to include the player connected to this client</param>
    public void Update (TSWrapper.TSRemote.TtsrUserInfo me, TSWrapper.TSRemote.TtsrPlayerInfo[] players, int[] idSpeakers, bool DrawMe) {
      // exclude yourself unless DrawMe is set
      if (!DrawMe) { idSpeakers = PlayerListTools.RemoveID (idSpeakers, me.Player.PlayerID); }
      // follow new speakers
      idSpeakersNew = PlayerListTools.FindNewIDs (idSpeakersOld, idSpeakers);
      // follow lost speakers
      idSpeakersGone = PlayerListTools.FindMissingIDs (idSpeakersOld, idSpeakers);
      // update old speaker list
      idSpeakersOld = new ArrayList (idSpeakers);
    }

    /// <summary>
    /// Empties all IDs in the lists
    /// Note: actual button removal is done by the list comparison algorithms
    /// </summary>
    public void Clear () {
      // After Clear the next Update reports everyone as new again. Buttons already in LFS must be
      // cleared separately, for example with ButtonManager.DeleteAll.
      idSpeakersOld  = new ArrayList ();
      idSpeakersNew  = new ArrayList ();
      idSpeakersGone = new ArrayList ();
    }

  }
}
