using static TSWrapper.TSRemote;
using System.Collections;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Keeping track of changes in TeamSpeak users
  /// </summary>
  class PlayerList {
    public ArrayList idPlayersOld,      // holds the old ids
                     idPlayersNew,      // holds new ids at time of comparison
                     idPlayersGone;     // holds ids of missing players
    public TtsrPlayerInfo[] PlayersOld; // player data at last run

    /// <summary>
    /// Constructor, initializes ArrayLists
    /// </summary>
    public PlayerList () {
      idPlayersOld = new ArrayList ();
      idPlayersNew = new ArrayList ();
      idPlayersGone = new ArrayList ();
      // A one-element array of default structs, not an empty one, is the initial value of "last
      // run".
      PlayersOld = new TtsrPlayerInfo[1];
    }

    /// <summary>
    /// Updates the PlayerList accumulator according to new players,
    /// the old player list and the value for DrawMe in the configuration file
    /// </summary>
    /// <param name="me">TeamSpeak connection status info</param>
    /// <param name="players">array of TeamSpeak players</param>
    /// <param name="DrawMe">Whether to include the player connected to this client</param>
    public void Update (TtsrUserInfo me, TtsrPlayerInfo[] players, bool DrawMe) {
      // exclude yourself unless DrawMe is set
      if (!DrawMe) {
        // This runs before the comparisons, so the local player appears in neither the new nor the
        // gone list.
        players = PlayerListTools.RemovePlayer (players, me.Player.PlayerID);
      }
      // follow new speakers
      idPlayersNew = PlayerListTools.FindNewPlayers (idPlayersOld, players);
      // follow lost speakers
      idPlayersGone = PlayerListTools.FindMissingPlayers (idPlayersOld, players);
      // update old speaker list
      idPlayersOld = new ArrayList (PlayerListTools.GetPlayerIDs (players));
    }

    /// <summary>
    /// Updates the old player with all data of the currently recorded players
    /// </summary>
    /// <param name="players">array of TeamSpeak players</param>
    public void UpdateOldPlayers (TtsrPlayerInfo[] players) {
      // The array reference is stored, not copied, so later changes by the caller also change
      // PlayersOld.
      PlayersOld = players;
    }

    /// <summary>
    /// Clears all accumulated information to empty structures
    /// </summary>
    public void Clear () {
      idPlayersOld = new ArrayList ();
      idPlayersNew = new ArrayList ();
      idPlayersGone = new ArrayList ();
      // The same one-element placeholder as in the constructor.
      PlayersOld = new TtsrPlayerInfo[1];
    } // end Clear

  } // end PlayerList
}
