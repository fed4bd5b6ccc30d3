using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

// Mono's Windows Forms can't make windows on two threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LFS_TeamSpeak.Tests
{
    /// <summary>
    /// A TcpListener on 127.0.0.1 in the place of LFS, and the program's LFSController and window
    /// linked to it by a connect tick, as Program.Main joins them.
    /// </summary>
    class LinkedLfs : IDisposable
    {
        public TcpListener Listener;
        public Socket Lfs;
        public Configuration Cfg;
        public MainWnd Wnd;
        public LFSController Lfsc;

        public LinkedLfs(Configuration cfg)
        {
            Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Cfg = cfg;
            Cfg.InSimHost.Port = ((IPEndPoint)Listener.LocalEndpoint).Port.ToString();
            Wnd = new MainWnd();
            Lfsc = new LFSController(ref Wnd, Cfg);
            Lfsc.TimerCallbackConnect(null);
            Accept();
        }

        /// <summary>
        /// Takes the program's next link as the one to read from
        /// </summary>
        public void Accept()
        {
            Lfs = Listener.AcceptSocket();
            Lfs.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// The next count bytes the program sent
        /// </summary>
        public byte[] Read(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = Lfs.Receive(data, read, count - read, SocketFlags.None);
                if (n == 0) throw new InvalidOperationException("the program closed the link");
                read += n;
            }
            return data;
        }

        /// <summary>
        /// The next packet the program sent, by its size byte
        /// </summary>
        public byte[] ReadPacket()
        {
            byte[] size = Read(1);
            byte[] packet = new byte[size[0]];
            packet[0] = size[0];
            Array.Copy(Read(size[0] - 1), 0, packet, 1, size[0] - 1);
            return packet;
        }

        /// <summary>
        /// Asserts that the program sent nothing more: a keep-alive sent now is the next packet.
        /// </summary>
        public void AssertNothingMore()
        {
            Lfsc.SendKeepAlive();
            Xunit.Assert.Equal(new byte[] { 4, 3, 0, 0 }, ReadPacket());
        }

        /// <summary>
        /// A fixed-size string field of a packet, up to its first NUL
        /// </summary>
        public static string Text(byte[] packet, int offset)
        {
            int end = Array.IndexOf(packet, (byte)0, offset);
            return Encoding.ASCII.GetString(packet, offset, (end < 0 ? packet.Length : end) - offset);
        }

        public void Dispose()
        {
            Lfs.Close();
            Listener.Stop();
        }
    }
}
