/*
 * Checks two parts of the older screens against canned data. The first test serves poster replies
 * from a LocalServer and loads AdManager twice. With a spinning-bike workout context and a good
 * reply, both AdManager and EventADController fetch the poster and apply the download. With a 404
 * reply, the scene's default texture ends up on the flag material. The second test feeds parsed
 * JSON straight into GameController.manager.equipMan and checks the title list and the gear
 * lookup, with no server involved.
 */
using System.Collections.Generic;
using LitJson;
using Tests.Game.Menus;
using UnityEngine;
using Xunit;

namespace Tests.Game.OldVersion
{
    /// <summary>The ride scene's posters (AdManager, EventADController) and the old screens' equipment and title lists
    /// (EquipMan.equipCat).</summary>
    [Collection("Unity")]
    public class OldVersionDataTests
    {
        [Fact]
        public void RidePosters_AskForTheWorkoutsPoster_ShowIt_OrTheDefaultOnAnError()
        {
            using (LocalServer server = new LocalServer())
            {
                server.Reply("/api/v2/match/poster", 200, "{\"code\":200,\"data\":{\"poster\":\"http://posters.example/ride.png\"}}");
                // One texture is the default for both components, so Assert.Same and
                // Assert.NotSame against it tell a downloaded poster from the fallback.
                Texture fallback = new Texture2D(1, 1);
                Material flag = new Material((Shader)null), eventFlag = new Material((Shader)null);
                MenuScreen.Load<AdManager>((ads, gc) =>
                {
                    GameObject ble = new GameObject("BLEBridge");
                    // Unity holds back the Awake of a component added to an inactive GameObject
                    // until that object is activated, and the test sets only the bridge's
                    // ConnectMode.
                    ble.SetActive(false);
                    BLEBridge.manager = ble.AddComponent<BLEBridge>();
                    BLEBridge.manager.ConnectMode = ConnectMode.SpinningBike;
                    // The workout match type, room 5 and workout 31 are what the expected query
                    // carries as rid=5 and sid=31.
                    gc.SetCurMatchTypeDirectly(MatchType.Workout);
                    gc.trainingMan.selectedWorkout = new Workout { id = 31 };
                    gc.roomMan.SetSelectedRoom(5);
                    ads.logoMaterial = new Material((Shader)null);
                    ads.flagMaterial = flag;
                    ads.defaultTexture = fallback;
                    EventADController eventAds = new GameObject("EventADController").AddComponent<EventADController>();
                    eventAds.material = eventFlag;
                    eventAds.defaultTexture = fallback;
                });

                // both ask for the spinning bike's workout poster of this room and workout, then show the download
                Assert.True(MenuScreen.RunUntil(() => flag.mainTexture != null && eventFlag.mainTexture != null), string.Join("\n", server.Seen));
                // There are exactly two identical poster requests, one from AdManager and one from
                // EventADController.
                Assert.Equal(2, server.Seen.FindAll(s => s == "GET /api/v2/match/poster?type=105&rid=5&sid=31").Count);
                Assert.Contains("GET /ride.png", server.Seen);
                Assert.NotSame(fallback, flag.mainTexture);
                Assert.NotSame(fallback, eventFlag.mainTexture);

                // no poster from the server: the scene's default
                server.Reply("/api/v2/match/poster", 404, "{}");
                // A fresh material is needed because the old one already holds the downloaded
                // texture, and the non-null wait would pass at once.
                flag = new Material((Shader)null);
                MenuScreen.Load<AdManager>((ads, gc) =>
                {
                    gc.SetCurMatchTypeDirectly(MatchType.Workout);
                    gc.trainingMan.selectedWorkout = new Workout { id = 31 };
                    ads.logoMaterial = new Material((Shader)null);
                    ads.flagMaterial = flag;
                    ads.defaultTexture = fallback;
                });
                Assert.True(MenuScreen.RunUntil(() => flag.mainTexture != null));
                Assert.Same(fallback, flag.mainTexture);
            }
        }

        [Fact]
        public void TitleDetail_TakesTheListedTitlesPlace_AndGearIsFoundByItsIdOrResource()
        {
            MenuScreen.Load<LoadingUI>();
            // The lists are filled by handing parsed JSON to the EquipMan directly.
            EquipMan man = GameController.manager.equipMan;
            man.ParseAchievementList(JsonMapper.ToObject("[{\"tid\":\"T1\",\"name\":\"Climber\",\"state\":1},{\"tid\":\"T2\",\"name\":\"Sprinter\",\"state\":0}]"));
            // the title screen asks for a title's detail while its intro is empty, and shows it once the detail is in
            man.ParseOneEquipItem(JsonMapper.ToObject("{\"tid\":\"T2\",\"name\":\"Sprinter\",\"state\":0,\"intro\":\"Win 3 sprints\","
                + "\"rules\":[{\"desc\":\"Sprints\",\"arg1\":\"3\",\"current\":1}]}"));
            // T2's detail replaces the listed entry in place, so the order stays T1, T2, and T1,
            // which got no detail, keeps an empty intro.
            List<EquipmentItem> titles = man.equipCat["title"];
            Assert.Equal(new[] { "T1", "T2" }, titles.ConvertAll(t => t.tid));
            Assert.Equal("", titles[0].intro);
            Assert.Equal("Win 3 sprints", titles[1].intro);
            Assert.Equal(1, titles[1].rules[0].current);

            // the gear screen finds the worn gear by its eid and the worn jersey by its resource
            man.ParseEquipmentList(JsonMapper.ToObject("[{\"type\":\"helmet\",\"items\":[{\"eid\":\"E1\",\"rid\":\"RM_H_1\",\"state\":1},{\"eid\":\"E2\",\"rid\":\"RM_H_2\",\"state\":0}]},"
                + "{\"type\":\"jerseys\",\"items\":[{\"eid\":\"E5\",\"rid\":\"RM_C_1\",\"state\":1},{\"eid\":\"E6\",\"rid\":\"RM_C_2\",\"state\":1}]}]"));
            // A helmet is matched by its eid and a jersey by its rid. E5 exists only under
            // jerseys, so the helmet lookup returns null.
            Assert.Equal("E2", man.GetItem("E2", "helmet", false).eid);
            Assert.Equal("E6", man.GetItem("RM_C_2", "jerseys", false).eid);
            Assert.Null(man.GetItem("E5", "helmet", false));
        }
    }
}
