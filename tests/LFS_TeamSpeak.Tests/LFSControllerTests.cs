/*
 * Drives LFSController over a real loopback link built by LinkedLfs, calling its timer callbacks
 * directly, and checks the bytes it sends and the status label of the shared MainWnd. Each test
 * first reads the 44-byte IS_ISI sent by the connect tick, so that later reads line up with the
 * packets under test. Where the program answers nothing, a TINY_NONE follows, and its echo shows
 * the reader got past the input before it.
 */
using System;
using System.Threading;
using LfsInSimLib.IS_Enums;
using Xunit;

namespace LFS_TeamSpeak.Tests
{
    public class LFSControllerTests
    {
        [Fact]
        public void ConnectTickSendsISIAndShowsTheLinkState()
        {
            Configuration cfg = new Configuration();
            cfg.InSimHost.AdminPassword = "secret";
            using (LinkedLfs lfs = new LinkedLfs(cfg))
            {
                byte[] isi = lfs.Read(44);
                // Size 44, ISP_ISI = 1, ReqI 1, Zero 0; the port 30999 below comes from the
                // default Configuration.
                Assert.Equal(new byte[] { 44, 1, 1, 0 }, new byte[] { isi[0], isi[1], isi[2], isi[3] });
                Assert.Equal(30999, BitConverter.ToUInt16(isi, 4));
                Assert.Equal(4, BitConverter.ToUInt16(isi, 6));
                Assert.Equal("secret", LinkedLfs.Text(isi, 12));
                Assert.Equal("LFS TeamSpeak", LinkedLfs.Text(isi, 28));
                Assert.Equal("InSim: Connected", lfs.Wnd.lblISStatus.Text);

                // a tick while linked keeps the state
                lfs.Lfsc.TimerCallbackConnect(null);
                Assert.Equal("InSim: Connected", lfs.Wnd.lblISStatus.Text);

                // nothing listening
                lfs.Listener.Stop();
                // Passing the same Wnd by ref makes this second controller write to the label
                // checked below, and its connect tick fails because the listener has stopped.
                LFSController unlinked = new LFSController(ref lfs.Wnd, cfg);
                unlinked.TimerCallbackConnect(null);
                Assert.Equal("Insim: Not connected", lfs.Wnd.lblISStatus.Text);
            }
        }

        [Fact]
        public void LinksAgainAfterLfsGoesAway()
        {
            using (LinkedLfs lfs = new LinkedLfs(new Configuration()))
            {
                lfs.Read(44);
                lfs.Lfs.Close();
                // keep-alive and connect ticks, as the timers run them, until a new link is asked for
                for (int i = 0; i < 50 && !lfs.Listener.Pending(); i++)
                {
                    lfs.Lfsc.TimerCallbackStatus(null);
                    Thread.Sleep(100);
                    lfs.Lfsc.TimerCallbackConnect(null);
                }
                lfs.Accept();
                Assert.Equal(44, lfs.Read(44)[0]);
                Assert.Equal("InSim: Connected", lfs.Wnd.lblISStatus.Text);
            }
        }

        [Fact]
        public void KeepAliveGoesBothWays()
        {
            using (LinkedLfs lfs = new LinkedLfs(new Configuration()))
            {
                lfs.Read(44);
                lfs.Lfsc.SendKeepAlive();
                Assert.Equal(new byte[] { 4, 3, 0, 0 }, lfs.Read(4));

                byte[] tiny = new byte[] { 4, 3, 0, 0 };
                lfs.Lfs.Send(tiny);
                Assert.Equal(tiny, lfs.Read(4));

                // an IS_VER and a TINY_NONE in one read
                byte[] verAndTiny = new byte[24];
                verAndTiny[0] = 20;
                verAndTiny[1] = 2;
                verAndTiny[2] = 1;
                Array.Copy(tiny, 0, verAndTiny, 20, 4);
                lfs.Lfs.Send(verAndTiny);
                Assert.Equal(tiny, lfs.Read(4));

                // a header and a body that come in pieces, and a packet of a type the library
                // doesn't know
                lfs.Lfs.Send(new byte[] { 4, 3 });
                // The pause lets the first two bytes arrive alone, so a second read must complete
                // the header.
                Thread.Sleep(100);
                lfs.Lfs.Send(new byte[] { 0, 0 });
                Assert.Equal(tiny, lfs.Read(4));
                // Split at 10 bytes, the IS_VER's body is cut in the middle and must be kept until
                // the rest and the TINY arrive.
                lfs.Lfs.Send(verAndTiny, 0, 10, System.Net.Sockets.SocketFlags.None);
                Thread.Sleep(100);
                lfs.Lfs.Send(verAndTiny, 10, 14, System.Net.Sockets.SocketFlags.None);
                Assert.Equal(tiny, lfs.Read(4));
                // Type 44 matches no PacketTypeEnum member; its size byte 8 still lets the reader
                // skip it and reach the TINY at offset 8.
                lfs.Lfs.Send(new byte[] { 8, 44, 0, 0, 0, 0, 0, 0, 4, 3, 0, 0 });
                Assert.Equal(tiny, lfs.Read(4));
            }
        }

        [Fact]
        public void ButtonsAndMessagesGoOnTheWire()
        {
            using (LinkedLfs lfs = new LinkedLfs(new Configuration()))
            {
                lfs.Read(44);

                lfs.Lfsc.AddButton(new LFSButton(3, 0, 150, 25, 5, ButtonStyleFlagsEnum.ISB_DARK | ButtonStyleFlagsEnum.ISB_C1, "Bob"));
                byte[] btn = lfs.Read(252);
                // BStyle 33 = ISB_DARK 32 + ISB_C1 1; ClickID 3 sits at offset 4.
                Assert.Equal(new byte[] { 252, 45, 1, 0, 3, 0, 33, 0, 0, 150, 25, 5 }, new ArraySegment<byte>(btn, 0, 12));
                Assert.Equal("Bob", LinkedLfs.Text(btn, 12));

                lfs.Lfsc.ClearButton(3);
                Assert.Equal(new byte[] { 8, 42, 0, 0, 0, 3, 0, 0 }, lfs.Read(8));

                lfs.Lfsc.ClearButtons();
                Assert.Equal(new byte[] { 8, 42, 0, 1, 0, 0, 0, 0 }, lfs.Read(8));

                lfs.Lfsc.SendMessage("hello");
                byte[] msl = lfs.Read(132);
                Assert.Equal(new byte[] { 132, 40, 0, 0 }, new ArraySegment<byte>(msl, 0, 4));
                Assert.Equal("hello", LinkedLfs.Text(msl, 4));
            }
        }
    }
}
