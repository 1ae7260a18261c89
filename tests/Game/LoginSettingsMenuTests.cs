using Xunit;

namespace Tests.Game
{
    /// <summary>The old settings menu at login, through the host's scene 0 and input lines: the settings button opens
    /// it, a tab switches, a difficulty is picked and the menu closes; the difficulty is kept where LoginSetting
    /// writes it (GameController.envData).</summary>
    [Collection("Unity")]
    public class LoginSettingsMenuTests
    {
        [Fact]
        public void TheLoginSettingsMenuKeepsTheDifficultyPickedInIt()
        {
            using (GameRun game = new GameRun())
            {
                game.Start();
                game.Do("click settingBtn");
                // outside a ride the menu opens on its second page, LoginSetting, which has no save button
                game.Until(() => game.Screen().Contains("[text] curState0: "), "the settings menu");
                Assert.DoesNotContain("[button] saveConfigBtn", game.Screen());
                game.Do("click Hard");
                game.Until(() => game.Screen().Contains("[text] curState6: Hard"), "the difficulty shown");

                game.Do("click environmentTab");
                game.Until(() => game.Screen().Contains("[button] saveConfigBtn"), "the environment page");
                Assert.DoesNotContain("curState6", game.Screen());
                game.Do("click settingTab");
                game.Do("click escButton");
                game.Until(() => !game.Screen().Contains("environmentTab"), "the menu to close");
                Assert.Contains("[button] loginBtn", game.Screen());
                Assert.Equal(2, GameController.manager.envData.currentLevel);
            }
        }
    }
}
