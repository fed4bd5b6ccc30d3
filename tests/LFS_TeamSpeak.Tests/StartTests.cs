using System.IO;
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
    }
}
