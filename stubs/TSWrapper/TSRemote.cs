// Stand-in for TSWrapper.TSRemote, the API of the TeamSpeak 2 client's remote-control DLL, which
// can't be had here. It stands in for a running client by reading teamspeak.txt in the working
// folder, anew at each call; no file means no client runs. One record a line:
//   version 2.0.32.60     the client's version
//   me 7 1 Alice          PlayerID ChannelID NickName of this client's user (none: not logged in)
//   player 8 1 Bob        one line for each player on the server
//   speaking 8 9          the IDs of those talking now
using System;
using System.Collections;
using System.IO;

namespace TSWrapper
{
    public class TSRemote
    {
        public struct TtsrVersion
        {
            public int Major;
        }

        public struct TtsrPlayerInfo
        {
            public int PlayerID;
            public int ChannelID;
            public string NickName;
        }

        public struct TtsrUserInfo
        {
            public TtsrPlayerInfo Player;
        }

        const string FileName = "teamspeak.txt";

        /// <summary>
        /// The records of teamspeak.txt, each split into its words, of which the fourth is the rest
        /// of the line; null when no client runs.
        /// </summary>
        static string[][] ReadRecords()
        {
            if (!File.Exists(FileName)) return null;
            ArrayList records = new ArrayList();
            foreach (string line in File.ReadAllLines(FileName))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0) records.Add(trimmed.Split(new char[] { ' ' }, 4));
            }
            return (string[][])records.ToArray(typeof(string[]));
        }

        static TtsrPlayerInfo ToPlayer(string[] record)
        {
            TtsrPlayerInfo player = new TtsrPlayerInfo();
            player.PlayerID = Convert.ToInt32(record[1]);
            player.ChannelID = Convert.ToInt32(record[2]);
            player.NickName = record[3];
            return player;
        }

        /// <summary>
        /// Major is 0 when no client runs.
        /// </summary>
        public static TtsrVersion ClientVersion
        {
            get
            {
                TtsrVersion version = new TtsrVersion();
                string[][] records = ReadRecords();
                if (records == null) return version;
                foreach (string[] record in records)
                {
                    if (record[0] == "version") version.Major = Convert.ToInt32(record[1].Split('.')[0]);
                }
                return version;
            }
        }

        /// <summary>
        /// Without a logged-in user, NickName is the client's empty name buffer: 30 NUL characters.
        /// </summary>
        public static TtsrUserInfo UserInfo
        {
            get
            {
                TtsrUserInfo info = new TtsrUserInfo();
                info.Player.NickName = new string('\0', 30);
                string[][] records = ReadRecords();
                if (records == null) return info;
                foreach (string[] record in records)
                {
                    if (record[0] == "me") info.Player = ToPlayer(record);
                }
                return info;
            }
        }

        /// <summary>
        /// Fills players with a new array of the players of a channel, or null when no client runs.
        /// </summary>
        public static void GetChannelInfo(int channelID, ref TtsrPlayerInfo[] players)
        {
            string[][] records = ReadRecords();
            if (records == null)
            {
                players = null;
                return;
            }
            ArrayList found = new ArrayList();
            foreach (string[] record in records)
            {
                if (record[0] != "player") continue;
                TtsrPlayerInfo player = ToPlayer(record);
                if (player.ChannelID == channelID) found.Add(player);
            }
            players = (TtsrPlayerInfo[])found.ToArray(typeof(TtsrPlayerInfo));
        }

        /// <summary>
        /// The IDs of the players talking now.
        /// </summary>
        public static int[] SpeakerIds
        {
            get
            {
                ArrayList ids = new ArrayList();
                string[][] records = ReadRecords();
                if (records == null) return new int[0];
                foreach (string[] record in records)
                {
                    if (record[0] != "speaking") continue;
                    string idList = String.Join(" ", record, 1, record.Length - 1);
                    foreach (string id in idList.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        ids.Add(Convert.ToInt32(id));
                    }
                }
                return (int[])ids.ToArray(typeof(int));
            }
        }
    }
}
