/*
 * Checks the program as a whole. The default Configuration must come back unchanged after
 * Configuration.Serialize and Deserialize. The built program, started under mono in a temporary
 * folder, must link to the port its config.xml names. The second test then resets the link while a
 * packet is half received and expects a fresh IS_ISI on a new link.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LfsInSimLib.IS_Enums;
using Xunit;

namespace LFS_TeamSpeak.Tests
{
    public class StartTests
    {
        [Fact]
        public void DefaultConfigurationSurvivesTheFileAsProgramMainWritesIt()
        {
            string file = Path.GetTempFileName();
            Configuration.Serialize(file, new Configuration());
            Configuration cfg = Configuration.Deserialize(file);
            File.Delete(file);

            Assert.Equal(ButtonStyleFlagsEnum.ISB_DARK | ButtonStyleFlagsEnum.ISB_C1, cfg.SpeakerButtonStyle.Style);
            Assert.Equal("127.0.0.1:29999", cfg.InSimHost.getHostString());
        }

        /// <summary>
        /// The program as a user starts it, from a folder whose config.xml they edited
        /// </summary>
        [Fact]
        public void StartedProgramLinksWhereConfigXmlSaysAndAgainAfterLfsResetsTheLink()
        {
            // A random folder name keeps each run's config.xml apart.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Configuration cfg = new Configuration();
            cfg.InSimHost.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            Configuration.Serialize(Path.Combine(folder, "config.xml"), cfg);
            // The path is quoted so that a space in it stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + new System.Uri(typeof(Program).Assembly.CodeBase).LocalPath + "\"");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            Process program = Process.Start(start);
            try
            {
                Socket lfs = Accept(listener);
                Assert.Equal(44, lfs.Receive(new byte[44]));
                // LFS goes away in the middle of a packet
                lfs.Send(new byte[] { 20, 2, 1, 0 });
                Thread.Sleep(200);
                // Linger on with a 0 s timeout makes Close reset the connection instead of ending
                // it normally.
                lfs.LingerState = new LingerOption(true, 0);
                lfs.Close();
                Assert.Equal(44, Accept(listener).Receive(new byte[44]));
            }
            finally
            {
                if (!program.HasExited) program.Kill();
                listener.Stop();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The program's next link, which its connect timer makes within 5 s
        /// </summary>
        static Socket Accept(TcpListener listener)
        {
            // Up to 150 checks 100 ms apart, about 15 s.
            for (int i = 0; i < 150 && !listener.Pending(); i++)
                Thread.Sleep(100);
            Assert.True(listener.Pending());
            Socket lfs = listener.AcceptSocket();
            lfs.ReceiveTimeout = 5000;
            return lfs;
        }
    }
}
