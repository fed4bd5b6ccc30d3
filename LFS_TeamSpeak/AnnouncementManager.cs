/*
 * Turns the joined and left player IDs tracked by a PlayerList into chat messages sent through the
 * LFSController, each with the configured announce prefix and sent only when its list is
 * non-empty.
 */
using System;
using TSWrapper;

namespace LFS_TeamSpeak
{
	class AnnouncementManager
	{
		private LFSController lfsc;
		private Configuration cfg;

		public AnnouncementManager(ref LFSController LFSControl, Configuration config)
		{
			lfsc = LFSControl;
			cfg = config;
		}

		public void Announce(TSRemote.TtsrPlayerInfo[] players, PlayerList pl)
		{
			if (pl.idPlayersNew.Count > 0) lfsc.SendMessage(cfg.GeneralOptions.AnnouncePrefix + "Player(s) joined: " + String.Join(", ", PlayerListTools.GetPlayerNamesByIDs(players, pl.idPlayersNew)));
			// Players who left are no longer in the current array, so their names come from the
			// previous snapshot.
			if (pl.idPlayersGone.Count > 0) lfsc.SendMessage(cfg.GeneralOptions.AnnouncePrefix + "Player(s) left: " + String.Join(", ", PlayerListTools.GetPlayerNamesByIDs(pl.PlayersOld, pl.idPlayersGone)));
		}
	}
}
