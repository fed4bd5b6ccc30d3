/*
 * Tests the TeamSpeak status display end to end by feeding client state through a teamspeak.txt
 * file and reading back the packets sent to a linked LFS. TeamSpeakSide builds the status object
 * together with its button and announcement managers and timer, and works in a fresh temporary
 * folder so each test has its own file. Each Poll rewrites or deletes that file and runs one
 * status check. The Assert helpers then read the next packet in sending order, so the calls in
 * each test must match the order in which the code sends packets. The last test checks the player
 * list helpers directly, without LFS.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TSWrapper;
using Xunit;

namespace LFS_TeamSpeak.Tests
{
    /// <summary>
    /// TeamSpeakStatus with the real managers, linked to LFS as Program.Main joins them, and
    /// teamspeak.txt in a working folder of its own
    /// </summary>
    class TeamSpeakSide : IDisposable
    {
        public LinkedLfs Lfs;
        TeamSpeakStatus tss;
        string oldFolder;

        public TeamSpeakSide(Configuration cfg)
        {
            oldFolder = Environment.CurrentDirectory;
            // The working folder is switched before anything reads teamspeak.txt, so the relative
            // file name used by Poll resolves inside this fresh random folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Lfs = new LinkedLfs(cfg);
            Lfs.Read(44);
            ButtonManager bManager = new ButtonManager(ref Lfs.Lfsc, cfg);
            AnnouncementManager aManager = new AnnouncementManager(ref Lfs.Lfsc, cfg);
            // Both managers and the status object are built on the same Lfs.Lfsc and window, and
            // the timer is attached afterwards because it takes the already built status object.
            tss = new TeamSpeakStatus(ref Lfs.Wnd, ref bManager, ref aManager, cfg);
            StatusTimer timer = new StatusTimer(ref tss);
            tss.AttachTimer(ref timer);
        }

        /// <summary>
        /// One poll of the client, whose state is these lines of teamspeak.txt (none: no client)
        /// </summary>
        public void Poll(params string[] lines)
        {
            // With no lines the file is removed entirely, which the status code treats as no
            // running client.
            if (lines.Length == 0) File.Delete("teamspeak.txt");
            else File.WriteAllLines("teamspeak.txt", lines);
            tss.GetTSInfo(null);
        }

        /// <summary>
        /// Asserts the next packet is an IS_BTN of the speaker style and default size
        /// </summary>
        public void AssertButton(byte clickID, byte top, string text)
        {
            byte[] btn = Lfs.ReadPacket();
            // Only the click ID at index 4 and the top at index 9 vary; the other eleven header
            // bytes are fixed for every speaker button, and the name starts at offset 12.
            Assert.Equal(new byte[] { 252, 45, 1, 0, clickID, 0, 33, 0, 0, top, 25, 5 }, new ArraySegment<byte>(btn, 0, 12));
            Assert.Equal(text, LinkedLfs.Text(btn, 12));
        }

        public void AssertButtonDeleted(byte clickID)
        {
            // The whole eight-byte packet must match, with the click ID at index 5.
            Assert.Equal(new byte[] { 8, 42, 0, 0, 0, clickID, 0, 0 }, Lfs.ReadPacket());
        }

        public void AssertMessage(string text)
        {
            byte[] msl = Lfs.ReadPacket();
            Assert.Equal(40, msl[1]);
            Assert.Equal("^2LFS TeamSpeak: " + text, LinkedLfs.Text(msl, 4));
        }

        /// <summary>
        /// Lfs is disposed first, then the old folder is restored so the temporary folder is no
        /// longer the working directory when it is deleted with its contents.
        /// </summary>
        public void Dispose()
        {
            Lfs.Dispose();
            string folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = oldFolder;
            Directory.Delete(folder, true);
        }
    }

    public class TeamSpeakStatusTests
    {
        /// <summary>
        /// The third number of each player line is a channel. Me puts the user in channel 1, and
        /// Dave, alone in channel 2, never gets a button or an announcement in these tests.
        /// </summary>
        const string Version = "version 2.0.32.60", Me = "me 7 1 Alice", Alice = "player 7 1 Alice", Bob = "player 8 1 Bob",
                     Dave = "player 9 2 Dave", Carol = "player 10 1 Carol";

        /// <summary>
        /// Turns off movement announcements, so the only packets left to assert are button packets.
        /// </summary>
        static Configuration Buttons()
        {
            Configuration cfg = new Configuration();
            cfg.GeneralOptions.AnnouncePlayerMovements = false;
            return cfg;
        }

        [Fact]
        public void StatusShowsClientAndUser()
        {
            using (TeamSpeakSide ts = new TeamSpeakSide(new Configuration()))
            {
                Control userLabel = ts.Lfs.Wnd.Controls.Find("lblTSUserStatus", true)[0];
                // Three polls trace the labels: the full state shows the user's name; a version
                // line alone keeps the client connected but loses the user; no file at all changes
                // only the status label.
                ts.Poll(Version, Me, Alice);
                Assert.Equal("TeamSpeak: Connected", ts.Lfs.Wnd.lblTSStatus.Text);
                Assert.Equal("Connected as Alice", userLabel.Text);

                ts.Poll(Version);
                Assert.Equal("TeamSpeak: Connected", ts.Lfs.Wnd.lblTSStatus.Text);
                Assert.Equal("Local user not found", userLabel.Text);

                ts.Poll();
                Assert.Equal("TeamSpeak not found: Is it running?", ts.Lfs.Wnd.lblTSStatus.Text);
                Assert.Equal("Local user not found", userLabel.Text);
            }
        }

        [Fact]
        public void TalkersOfTheChannelGetAButtonUntilTheyStop()
        {
            using (TeamSpeakSide ts = new TeamSpeakSide(Buttons()))
            {
                // Dave also speaks but is in another channel. Alice gets click ID 0 at top 150,
                // and Bob the next ID, 1, at 145, one button height of 5 lower.
                ts.Poll(Version, Me, Alice, Bob, Dave, "speaking 7 8 9");
                ts.AssertButton(0, 150, "Alice");
                ts.AssertButton(1, 145, "Bob");
                ts.Lfs.AssertNothingMore();

                ts.Poll(Version, Me, Alice, Bob, Dave, "speaking 7 9");
                ts.AssertButtonDeleted(1);
                ts.Lfs.AssertNothingMore();
            }
        }

        [Fact]
        public void JoinsAndLeavesOfTheChannelAreAnnounced()
        {
            using (TeamSpeakSide ts = new TeamSpeakSide(new Configuration()))
            {
                ts.Poll(Version, Me, Alice, Bob, Dave);
                ts.AssertMessage("Player(s) joined: Alice, Bob");

                // The join message comes before the leave message, and Dave is never reported.
                ts.Poll(Version, Me, Alice, Carol, Dave);
                ts.AssertMessage("Player(s) joined: Carol");
                ts.AssertMessage("Player(s) left: Bob");
                ts.Lfs.AssertNothingMore();
            }
        }

        [Fact]
        public void NoButtonWhereThePositionsLeaveNoRoom()
        {
            Configuration cfg = Buttons();
            // Tops go down by 5 from 150. Bob takes 150, and Alice, listed before Carol, takes
            // 145. Carol would need 140, which is under the yLimit of 145, so she gets no button,
            // and neither does Erin later.
            cfg.ButtonPositions.yLimit = 145;
            using (TeamSpeakSide ts = new TeamSpeakSide(cfg))
            {
                ts.Poll(Version, Me, Alice, Bob, Carol, "speaking 8");
                ts.AssertButton(0, 150, "Bob");
                // two new speakers in one poll, with room for one
                ts.Poll(Version, Me, Alice, Bob, Carol, "speaking 8 7 10");
                ts.AssertButton(1, 145, "Alice");
                ts.Lfs.AssertNothingMore();
                ts.Poll(Version, Me, Alice, Bob, Carol, "player 11 1 Erin", "speaking 8 7 10 11");
                ts.Lfs.AssertNothingMore();
            }
        }

        [Fact]
        public void NoButtonPastMaxNumberButtonsAndAFreedClickIDIsUsedAgain()
        {
            Configuration cfg = Buttons();
            cfg.ButtonOptions.FirstButtonID = 5;
            cfg.ButtonOptions.MaxNumberButtons = 1;
            using (TeamSpeakSide ts = new TeamSpeakSide(cfg))
            {
                // With room for only one button, Alice takes click ID 5, the configured first ID,
                // and Bob gets nothing.
                ts.Poll(Version, Me, Alice, Bob, "speaking 7 8");
                ts.AssertButton(5, 150, "Alice");
                ts.Lfs.AssertNothingMore();

                ts.Poll(Version, Me, Alice, Bob);
                ts.AssertButtonDeleted(5);
                // Once Alice's button is deleted, Bob takes the same freed ID 5.
                ts.Poll(Version, Me, Alice, Bob, "speaking 8");
                ts.AssertButton(5, 150, "Bob");
            }
        }

        [Fact]
        public void DrawMeOffLeavesTheUserOut()
        {
            Configuration cfg = new Configuration();
            cfg.GeneralOptions.DrawMe = false;
            using (TeamSpeakSide ts = new TeamSpeakSide(cfg))
            {
                // Alice is the local user, so she gets neither a button nor a join message. The
                // button packet for Bob is sent before the announcement.
                ts.Poll(Version, Me, Alice, Bob, "speaking 7 8");
                ts.AssertButton(0, 150, "Bob");
                ts.AssertMessage("Player(s) joined: Bob");
                ts.Lfs.AssertNothingMore();
            }
        }

        [Fact]
        public void AClashClearsAllButtons()
        {
            using (TeamSpeakSide ts = new TeamSpeakSide(Buttons()))
            {
                // Bob appears twice, so two buttons are sent for him. The third packet differs
                // from a single deletion of click ID 0 by a 1 at index 3.
                ts.Poll(Version, Me, Alice, Bob, Bob, "speaking 8");
                ts.AssertButton(0, 150, "Bob");
                ts.AssertButton(1, 145, "Bob");
                Assert.Equal(new byte[] { 8, 42, 0, 1, 0, 0, 0, 0 }, ts.Lfs.ReadPacket());
            }
        }

        [Fact]
        public void PlayerListToolsFindNewMissingAndNamedPlayers()
        {
            TSRemote.TtsrPlayerInfo[] players = new TSRemote.TtsrPlayerInfo[3];
            players[0].PlayerID = 7; players[0].NickName = "Alice";
            players[1].PlayerID = 8; players[1].NickName = "Bob";
            players[2].PlayerID = 10; players[2].NickName = "Carol";
            // Old IDs are 8 and 9 and the current players are 7, 8 and 10, so 7 and 10 are new and
            // 9 is missing.
            ArrayList old = new ArrayList(new int[] { 8, 9 });

            Assert.Equal(new object[] { 7, 10 }, PlayerListTools.FindNewPlayers(old, players).ToArray());
            Assert.Equal(new object[] { 9 }, PlayerListTools.FindMissingPlayers(old, players).ToArray());
            Assert.Equal(new int[] { 7, 10 }, PlayerListTools.GetPlayerIDs(PlayerListTools.RemovePlayer(players, 8)));
            // Removing an ID that is absent leaves the array unchanged.
            Assert.Equal(new int[] { 7, 8, 10 }, PlayerListTools.RemoveID(new int[] { 7, 8, 10 }, 9));
            // The names come back in the order of the player array, not the order of the requested
            // IDs 10 and 8.
            Assert.Equal(new string[] { "Bob", "Carol" }, PlayerListTools.GetPlayerNamesByIDs(players, new ArrayList(new int[] { 10, 8 })));
        }
    }
}
