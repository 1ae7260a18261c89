using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J1 start-up and J20 settings: scene 0 with the persistent controllers, run by frames as the player
    /// runs it; the settings file under Application.persistentDataPath.</summary>
    [Collection("Unity")]
    public class StartupTests : System.IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "startup-" + System.Guid.NewGuid().ToString("N"));
        readonly string m_OldDir = System.Environment.GetEnvironmentVariable("UNITY_PLAYER_DIR");

        public StartupTests()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_Dir);
            Player.Reset();
            GameController.manager = null;
            NetworkController.manager = null;
            StaticSoundMan.manager = null;
            Player.RegisterScene(40, "StartupTest", () =>
            {
                new GameObject("GameController").AddComponent<GameController>();
                new GameObject("NetworkController").AddComponent<NetworkController>();
                new GameObject("StaticSoundMan").AddComponent<StaticSoundMan>().mixer = new UnityEngine.Audio.AudioMixer();
            });
        }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_OldDir);
            Player.Reset();
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        [Fact]
        public void FirstLaunch_KeepsOneController_WithCheckedWheelAndDefaultSettings()
        {
            SceneManager.LoadScene(40);
            Player.RunFrame();
            GameController gc = GameController.manager;
            Assert.NotNull(gc);
            // The scene's serialized user has no wheel yet: the standard 2050 mm.
            Assert.Equal(2050u, gc.userInfo.BWD);
            // No settings file on a first launch: the defaults.
            Assert.NotNull(gc.settingInfo);
            Assert.Equal(0.5f, gc.settingInfo.volume);
            Assert.True(gc.settingInfo.screenFull);

            // The scene loaded again: its new copy goes, the kept controller stays.
            SceneManager.LoadScene(40);
            Player.RunFrame();
            Assert.Same(gc, GameController.manager);
            Assert.Single(Object.FindObjectsOfType<GameController>());

            // Login: the user's wheel is checked, bounds included; other riders are kept apart from the user.
            gc.UpdateUserInfo(new sync_messages.UserInfo { id = 7, BWD = 2600 }, "tok", "refresh");
            Assert.Equal(2600u, gc.userInfo.BWD);
            Assert.Equal("tok", gc.serverToken);
            gc.UpdateUser(new sync_messages.UserInfo { id = 9, BWD = 899 });
            sync_messages.UserInfo other;
            Assert.True(gc.TryGetUser(9, out other));
            Assert.Equal(2050u, other.BWD);
            Assert.True(gc.IsUserExist(7));
            gc.RemoveUser(9);
            Assert.False(gc.IsUserExist(9));
        }

        [Fact]
        public void Settings_SavedThenReadBack_AndADamagedFileGivesNone()
        {
            // The settings file is a BinaryFormatter file (SystemSettingUI); .NET runs it only with this switch set.
            System.AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
            SystemSettingInfo saved = new SystemSettingInfo
            {
                screenWidth = 1920, screenHeight = 1080, screenFull = false, powerShow = true, graphQuality = 2,
                screenSizeIdx = 3, volume = 0.25f, voiceVolume = 0.75f, language = "en"
            };
            SystemSettingInfo.SaveSystemInfo(saved);
            SystemSettingInfo read = SystemSettingInfo.ParseSystemInfo();
            Assert.True(saved.EqualTo(read));
            Assert.False(saved.EqualTo(new SystemSettingInfo()));

            File.WriteAllText(Path.Combine(Application.persistentDataPath, "settingPC.nb"), "garbage");
            Assert.Null(SystemSettingInfo.ParseSystemInfo());
            SystemSettingInfo.DelFile();
            Assert.Null(SystemSettingInfo.ParseSystemInfo());
        }
    }
}
