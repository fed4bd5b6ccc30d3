/*
 * Checks that IsTcpSocket.Disconnect(true) closes the TCP link: the listening peer's Receive
 * returns 0, and Connected turns false within up to 100 polls 50 ms apart.
 */
using System.Net;
using System.Net.Sockets;
using LfsInSimLib;
using Xunit;

namespace LFS_TeamSpeak.Tests
{
    public class IsTcpSocketTests
    {
        [Fact]
        public void DisconnectInTheBackgroundClosesTheLink()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                IsTcpSocket socket = new IsTcpSocket();
                socket.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                Socket lfs = listener.AcceptSocket();
                // Makes Receive throw instead of hanging if nothing arrives.
                lfs.ReceiveTimeout = 5000;
                socket.Disconnect(true);
                // LFS reads the end of the link
                Assert.Equal(0, lfs.Receive(new byte[4]));
                // the disconnect ends on a callback thread, a moment later
                for (int i = 0; i < 100 && socket.Connected; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.False(socket.Connected);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
