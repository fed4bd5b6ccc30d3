using System;
using System.Collections.Generic;

using static TSWrapper.TSRemote;
using System.Collections;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Compiles a set of support methods to work with ArrayLists and TeamSpeak players.
  /// Used to generate Player Lists and compare them in order to find new/old players.
  /// </summary>
  static class PlayerListTools {
    /// <summary>
    /// Finds new items in <current> not containing items in <old>
    /// </summary>
    /// <returns>Items found in <current> but not in <old></returns>
    /// <param name="old">Old list with items that might not be in <current> anymore</param>
    /// <param name="current">Current list with items related to <old></param>
    public static ArrayList FindNewIDs (ArrayList old, int[] current) {
      ArrayList found = new ArrayList ();
      foreach (int id in current) {
        // ArrayList.Contains boxes and compares with Equals, so int IDs match by value. The cost
        // is O(n·m), which is fine for small server lists.
        if (!old.Contains (id)) {
          // Duplicate IDs in current are each added again.
          found.Add (id);
        }
      }
      return found;
    }

    /// <summary>
    /// Converts the player structure + finds the IDs that are new
    /// </summary>
    /// <param name="old">Old list with items that might not be in <current> anymore</param>
    /// <param name="current">Current list of TeamSpeak players</param>
    /// <returns>Array of players found in <current> but not in <old></returns>
    public static ArrayList FindNewPlayers (ArrayList old, TtsrPlayerInfo[] current) {
      return FindNewIDs (old, GetPlayerIDs (current));
    }

    /// <summary>
    /// Finds leaving IDs in <old> not existing in <current>
    /// </summary>
    /// <param name="old">Old list with items that might not be in <current> anymore</param>
    /// <param name="current">Current list with items related to <old></param>
    /// <returns>Items found in <old> but not in <current></returns>
    public static ArrayList FindMissingIDs (ArrayList old, int[] current) {
      ArrayList found = new ArrayList ();
      // Wrapping the array in an ArrayList gives it Contains; its contents match current.
      ArrayList cur = new ArrayList (current);
      foreach (int id in old) {
        if (!cur.Contains (id)) {
          found.Add (id);
        }
      }
      return found;
    }

    /// <summary>
    /// Converts the player structure + finds the IDs that are gone
    /// </summary>
    /// <param name="old">Old list with items that might not be in <current> anymore</param>
    /// <param name="current">Current list of TeamSpeak players</param>
    /// <returns>Array of players found in <old> but not in <current></returns>
    public static ArrayList FindMissingPlayers (ArrayList old, TtsrPlayerInfo[] current) {
      return FindMissingIDs (old, GetPlayerIDs (current));
    }

    /// <summary>
    /// Removes an ID <id> from an Array <arr>
    /// </summary>
    /// <param name="arr">Array with all IDs</param>
    /// <param name="id">ID to remove from the array</param>
    /// <returns>Array without the ID <id></returns>
    public static int[] RemoveID (int[] arr, int id) {
      ArrayList t = new ArrayList (arr);
      // Only the first occurrence is removed. If the ID is missing, the array comes back
      // unchanged.
      t.Remove (id);
      return (int[])t.ToArray (typeof (int));
    }

    /// <summary>
    /// Removes an ID <id> from an Array of structured players <arr>,
    /// identifying the player by ID (used to exclude yourself)
    /// </summary>
    /// <param name="arr">Array of TtsrPlayerInfo with all players</param>
    /// <param name="id">PlayerID to remove from the array</param>
    /// <returns>Array without the ID <id></returns>
    public static TtsrPlayerInfo[] RemovePlayer (TtsrPlayerInfo[] arr, int id) {
      ArrayList pplayers = new ArrayList (arr);
      ArrayList ids = new ArrayList (GetPlayerIDs (arr));
      int i;
      // The ID list and the player list have the same order and length, so the index found in one
      // addresses the same player in the other. Only the first match is removed.
      if ( (i = ids.IndexOf (id))!= -1) { pplayers.RemoveAt (i); }

      return (TtsrPlayerInfo[]) pplayers.ToArray (typeof(TtsrPlayerInfo));
    }

    /// <summary>
    /// Converts the structured player info into an arrya holding only IDs
    /// </summary>
    /// <param name="arr">Array of TtsrPlayerInfo with all players</param>
    /// <returns>Array of IDs corresponding to the players in <arr></returns>
    public static int[] GetPlayerIDs (TtsrPlayerInfo[] arr) {
      // An empty input gives an empty array. A null input throws.
      int[] IDs = new int[arr.Length];
      for (int i = 0; i < arr.Length; i++) {
        IDs[i] = arr[i].PlayerID;
      }
      return IDs;
    }

    /// <summary>
    /// Finds the nick names corresponding to the IDs
    /// </summary>
    /// <param name="players">Array of TtsrPlayerInfo with all players</param>
    /// <param name="IDs">Array of IDs to scan for, length determines return size</param>
    /// <returns>Array of names corresponding to the IDs in <IDs></returns>
    public static string[] GetPlayerNamesByIDs (TtsrPlayerInfo[] players, ArrayList IDs) {
      // The result length equals IDs.Count. IDs not found in players leave null entries at the
      // end. If players holds duplicates of a listed ID, j goes past the end and an
      // IndexOutOfRangeException is thrown.
      string[] names = new string[IDs.Count];
      int j = 0;
      foreach (TtsrPlayerInfo p in players) {
        if (IDs.Contains (p.PlayerID)) {
          names[j++] = p.NickName;
        }
      }
      return names;
    }

  } // end PlayerListTools
} // end namespace
