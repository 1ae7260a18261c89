using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>The game's start: the host's scenes against the server stand-in, through the HTTP proxy setting;
    /// typing an account and password and clicking login reaches the home scene, whose requests are answered (the intro's
    /// poster among them).</summary>
    [Collection("Unity")]
    public class GameStartTests
    {
        [Fact]
        public void LoginReachesTheHomeAndItsRequestsAreAnswered()
        {
            using (GameRun game = new GameRun())
            {
                // the login window comes once the resources are in and the server list has come
                game.Start();
                game.Login();
                Assert.Equal("rider@example.com", Player.ActiveGameObjects().First(go => go.name == "emailInputField").GetComponent<InputField>().text);

                game.Until(() => SceneManager.GetActiveScene().name == "Index" && game.Server.Requests.Contains("GET /api/v2/boot/config 200")
                    && game.Server.Requests.Contains("GET /api/v2/match/events 200"), "the home scene and its requests");
                // the intro shows the boot config's poster
                game.Until(() => game.Server.Requests.Contains("GET /posters/boot.png 200") && Object.FindObjectOfType<IntroUI>().adImage.sprite != null, "the boot poster");
                // the home's reply is applied: a new account (its free distance counts) without a subscription
                game.Until(() => GameController.manager.subscribeMan.isNewUser, "the home's reply");
                string[] asked = game.Server.Requests;
                foreach (string r in new[] { "GET /api/v1/match/resource 200", "GET /api/v1/endpoints 200", "GET /api/v2/match/config/boot 200",
                    "POST /api/v2/match/login 200", "GET /api/v2/match/home 200", "GET /api/v2/boot/config 200" })
                    Assert.Contains(r, asked);
                Assert.Equal("NewRider", GameController.manager.userInfo.nickname);
                Assert.Equal("stand-in-token", GameController.manager.serverToken);
                Assert.Equal(0, GameController.manager.subscribeMan.subscribeTime);
                // on first entry the home opens on device pairing
                string screen = game.Screen();
                Assert.Contains("[button] nextBtn", screen);
                Assert.DoesNotContain("loginBtn", screen);
                // leaving pairing without devices: the new account chooses its first bike, the menu hidden until then
                // (GameRun.ToHomeMenu chooses it)
                game.Do("click nextBtn");
                game.Until(() => game.Screen().Contains("[button] bike0Btn"), "the first-bike choice");
                Assert.DoesNotContain("equipBtn", game.Screen());
            }
        }
    }
}
