// Stand-in for Live for Speed (LFS), the racing game, on its InSim TCP port, written from the InSim
// version 4 protocol alone. It listens on 127.0.0.1 (port 29999 unless given), serves one
// connection at a time, prints a line for each packet that arrives, answers an IS_ISI that has a
// ReqI with an IS_VER, and sends a TINY_NONE keep-alive every 10 s, as LFS does.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LfsServer
{
    class LfsServer
    {
        const byte ISP_ISI = 1, ISP_VER = 2, ISP_TINY = 3, ISP_MSL = 40, ISP_BFN = 42, ISP_BTN = 45;
        const int KeepAliveSeconds = 10;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 29999;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Print("listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Print("connected");
                try
                {
                    Serve(client);
                }
                catch (IOException) { }
                catch (SocketException) { }
                client.Close();
                Print("closed");
            }
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        /// <summary>
        /// Reads packets until the program closes the connection.
        /// </summary>
        static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            DateTime nextKeepAlive = DateTime.Now.AddSeconds(KeepAliveSeconds);
            while (true)
            {
                if (DateTime.Now >= nextKeepAlive)
                {
                    stream.Write(new byte[] { 4, ISP_TINY, 0, 0 }, 0, 4);
                    Print("sent TINY keep-alive");
                    nextKeepAlive = nextKeepAlive.AddSeconds(KeepAliveSeconds);
                }
                if (!client.Client.Poll(100000, SelectMode.SelectRead)) continue;
                byte[] packet = ReadPacket(stream);
                if (packet == null) return;
                Print(Describe(packet));
                if (packet[1] == ISP_ISI && packet[2] != 0)
                {
                    byte[] ver = new byte[20];
                    ver[0] = 20;
                    ver[1] = ISP_VER;
                    ver[2] = packet[2];
                    Encoding.ASCII.GetBytes("0.5Z", 0, 4, ver, 4);     // Version[8]
                    Encoding.ASCII.GetBytes("S2", 0, 2, ver, 12);      // Product[6]
                    ver[18] = 4;                                        // InSimVer
                    stream.Write(ver, 0, ver.Length);
                }
            }
        }

        /// <summary>
        /// A whole packet, whose first byte is its size in bytes; null when the connection closed.
        /// </summary>
        static byte[] ReadPacket(NetworkStream stream)
        {
            int size = stream.ReadByte();
            if (size < 4) return null;
            byte[] packet = new byte[size];
            packet[0] = (byte)size;
            for (int read = 1; read < size; )
            {
                int n = stream.Read(packet, read, size - read);
                if (n == 0) return null;
                read += n;
            }
            return packet;
        }

        /// <summary>
        /// A fixed-size string field: its bytes up to the first NUL.
        /// </summary>
        static string Text(byte[] packet, int offset, int length)
        {
            length = Math.Min(length, packet.Length - offset);
            int end = Array.IndexOf(packet, (byte)0, offset, length);
            return Encoding.Default.GetString(packet, offset, (end < 0 ? offset + length : end) - offset);
        }

        static string Describe(byte[] p)
        {
            switch (p[1])
            {
                case ISP_ISI:
                    return "ISI ReqI=" + p[2] + " Flags=" + BitConverter.ToUInt16(p, 6) + " UDPPort=" + BitConverter.ToUInt16(p, 4)
                        + " Admin='" + Text(p, 12, 16) + "' IName='" + Text(p, 28, 16) + "'";
                case ISP_TINY:
                    return "TINY ReqI=" + p[2] + " SubT=" + p[3];
                case ISP_BTN:
                    return "BTN ReqI=" + p[2] + " UCID=" + p[3] + " ClickID=" + p[4] + " Inst=" + p[5] + " BStyle=" + p[6]
                        + " L=" + p[8] + " T=" + p[9] + " W=" + p[10] + " H=" + p[11] + " Text='" + Text(p, 12, 240) + "'";
                case ISP_BFN:
                    return p[3] == 0 ? "BFN SubT=0 ClickID=" + p[5] : "BFN SubT=" + p[3];
                case ISP_MSL:
                    return "MSL Msg='" + Text(p, 4, 128) + "'";
                default:
                    return "type " + p[1] + " size " + p[0];
            }
        }
    }
}
