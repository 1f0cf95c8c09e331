using System;
using System.IO;
using ControlLibrary;
using GRouteMap.Properties;

namespace GRouteMap.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public void Dispose()
        {
            if (File.Exists(_file)) File.Delete(_file);
        }

        [Fact]
        public void AddPlace_RefusesBlank_PutsNewFirst_MovesRepeatedWithoutDoubling()
        {
            Settings settings = Settings.Load(_file);

            Assert.False(settings.AddPlace(""));
            Assert.False(settings.AddPlace("   "));
            Assert.Empty(settings.MRUList);

            Assert.True(settings.AddPlace("東京駅"));
            Assert.True(settings.AddPlace("大阪駅"));
            Assert.Equal(new[] { "大阪駅", "東京駅" }, settings.MRUList);

            Assert.True(settings.AddPlace("東京駅"));
            Assert.Equal(new[] { "東京駅", "大阪駅" }, settings.MRUList);
        }

        [Fact]
        public void SaveSetting_IsReadBackOnAFreshLoad()
        {
            Settings settings = Settings.Load(_file);
            settings.AddPlace("名古屋駅");
            settings.Address1 = "名古屋駅";
            settings.Address2 = "京都駅";
            settings.Moving = 3;
            settings.Highways = false;
            settings.Voice = true;
            settings.MainWindow = new Win32API.WINDOWPLACEMENT
            {
                length = 44,
                showCmd = 1,
                rcNormalPosition = new Win32API.RECT { Left = 10, Top = 20, Right = 1010, Bottom = 720 }
            };
            settings.SaveSetting();

            Settings read = Settings.Load(_file);
            Assert.Equal(new[] { "名古屋駅" }, read.MRUList);
            Assert.Equal("名古屋駅", read.Address1);
            Assert.Equal("京都駅", read.Address2);
            Assert.Equal(3, read.Moving);
            Assert.False(read.Highways);
            Assert.True(read.Voice);
            Assert.Equal(settings.MainWindow, read.MainWindow);
        }

        [Fact]
        public void Load_UnreadableFile_GivesDefaults()
        {
            File.WriteAllText(_file, "{ not json");

            Settings read = Settings.Load(_file);
            Assert.Empty(read.MRUList);
            Assert.Equal(string.Empty, read.Address1);
            Assert.Equal(0, read.MainWindow.length);
        }
    }
}
