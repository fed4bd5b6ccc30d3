/*
 * Polls the TeamSpeak client on each timer tick and passes what it finds to the status window, the
 * button display and the announcer. GetTSInfo pauses the timer, checks the client, reads the local
 * user and the players in that user's channel, and updates the speaker and player lists. It
 * restarts the timer on each return path. AttachTimer has to be called before the first tick.
 */
using System;
using TSWrapper;

namespace LFS_TeamSpeak
{
    class TeamSpeakStatus
    {
        private Configuration cfg;
        private MainWnd wnd;
        private StatusTimer timer;
        private ButtonManager btnManager;
        private AnnouncementManager annManager;

        private int[] idSpeakers;
        private TSRemote.TtsrUserInfo me;
        TSRemote.TtsrPlayerInfo[] players;
        SpeakerList speakerList;
        PlayerList playerList;
        TSRemote.TtsrVersion TSver;

        private bool DebugMode;

        public TeamSpeakStatus(ref MainWnd wndMain, ref ButtonManager buttonManager, ref AnnouncementManager announceManager, Configuration config)
        {
            cfg = config;
            wnd = wndMain;
            btnManager = buttonManager;
            annManager = announceManager;
            // Starts as a one-element array. GetChannelInfo receives it by reference and can
            // replace it.
            players = new TSRemote.TtsrPlayerInfo[1];
            speakerList = new SpeakerList();
            playerList = new PlayerList();
            DebugMode = false;
        }

        public void AttachTimer(ref StatusTimer t)
        {
            timer = t;
        }

        public bool TSVerify()
        {
            TSver = TSRemote.ClientVersion;
            // A major version of 0 is taken to mean that no running client answered.
            return TSver.Major != 0;
        }

        public void GetTSInfo(object x)
        {
            timer.Pause(DebugMode);

            if (TSVerify()) wnd.TSConnected(true);
            else
            {
                wnd.TSConnected(false);
                wnd.TSPlayerFound(false, "");
                timer.Restart(DebugMode);
                return; // If we're not connected to TS, we won't get anything below. Just break out here
            }

            me = TSRemote.UserInfo;
            // An empty nickname, seen as a null first character, means the client has no logged-in
            // user.
            if (me.Player.NickName[0] != '\0') wnd.TSPlayerFound(true, me.Player.NickName);
            else
            {
                wnd.TSPlayerFound(false, me.Player.NickName);
                timer.Restart(DebugMode);
                return; // We're connected to a TS server, but don't appear to be logged (i.e.: Connection dialog). Break out
            }

            TSRemote.GetChannelInfo(me.Player.ChannelID, ref players);
            if (players != null)
            {
                idSpeakers = TSRemote.SpeakerIds;
                speakerList.Update(me, players, idSpeakers, cfg.GeneralOptions.DrawMe);
                playerList.Update(me, players, cfg.GeneralOptions.DrawMe);
                try
                {
                    btnManager.Display(players, speakerList);
                }
                catch (ArgumentException) { speakerList.Clear(); playerList.Clear(); btnManager.DeleteAll(); } // Connection reset. Clear
                if (cfg.GeneralOptions.AnnouncePlayerMovements) annManager.Announce(players, playerList);
                // This must run after Announce, because Announce reads the previous snapshot to
                // name players who left and this call replaces it with the current players.
                playerList.UpdateOldPlayers(players);
            }

            timer.Restart(DebugMode);
        }
    }
}
