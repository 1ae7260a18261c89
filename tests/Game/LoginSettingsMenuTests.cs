using System.IO;
using System.Text;
using Tests.Game.OldVersion;
using torlarex;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    /// <summary>The old settings menu at login and the tutorial it starts, through the host's scene 0 and input lines:
    /// the menu opens on its environment page, whose change its save button and its Esc button (confirmed) keep; the
    /// tutorial runs to its end, and its statuses go out once the ride link is up.</summary>
    [Collection("Unity")]
    public class LoginSettingsMenuTests
    {
        [Fact]
        public void AtLogin_TheEnvironmentPageIsSavedByItsSaveButton_AndByEscConfirmed()
        {
            using (GameRun game = new GameRun())
            {
                game.Start();
                game.Do("click settingBtn");
                // outside a ride the menu opens on page 1 without its tab buttons (a ride's ShowMenu shows them)
                game.Until(() => game.Screen().Contains("[button] saveConfigBtn"), "the settings menu");
                Assert.DoesNotContain("personalTab", game.Screen());
                game.Do("type resolutionDrop 1280x720");
                game.Do("click saveConfigBtn");
                Assert.Equal(1280, Screen.width);

                game.Do("type resolutionDrop 1366x768");
                game.Do("click escButton");
                GameRun.Frames(1);
                game.Do("click confirmBt");
                Assert.Equal(1366, Screen.width);
                game.Until(() => !game.Screen().Contains("saveConfigBtn"), "the menu to close");
                Screen.SetResolution(1920, 1080, true);
            }
        }

        [Fact]
        public void TheTutorialRunsToItsEnd_AndItsStatusesGoOutOnTheRideLink()
        {
            using (GameRun game = new GameRun())
            using (OldLobbyTests.ContestServer ride = new OldLobbyTests.ContestServer())
            {
                game.Start();
                game.Do("click settingBtn");
                game.Until(() => game.Screen().Contains("[button] tutorialBtn"), "the settings menu");
                game.Do("click tutorialBtn");
                // no ANT stick: the receiver's intro pages, then device back, the fitness test, its close, free riding
                foreach (string button in new[] { "leftBtn", "rightBtn", "guideLeftButton", "rightBtn", "rightBtn", "rightBtn", "rightBtn",
                    "rightBtn", "guideRightButton", "guideLeftButton", "guideRightButton", "guideRightButton", "rightBtn", "rightBtn" })
                    game.Do("click " + button);
                Assert.False(TutorialControl.instance.gameObject.activeSelf);

                // the link as a ride opens it
                NetworkController.manager.enetClient.Config("127.0.0.1", ride.Port);
                NetworkController.manager.enetClient.Connect(new Protocol { msgno = 4103, stream = new MemoryStream(Encoding.UTF8.GetBytes("{}")) });
                game.Until(() => ride.Count(0x2020) == 5, "the tutorial's statuses");
                foreach (int status in new[] { 10, 20, 30, 40, 50 })
                    Assert.True(ride.Got(0x2020, "{\"status\":" + status + "}"));
            }
        }
    }
}
