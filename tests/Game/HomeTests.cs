/*
 * Tests the home scene's managers directly, without the server. The constructor resets Player,
 * then installs a new GameController as the static GameController.manager with a small UserInfo
 * whose equipment dictionary starts empty. Each test then feeds one manager and reads it back: the
 * index reducer's page switches, the level thresholds on MemberShip, and EquipMan's parsing of
 * config and shop lists.
 */
using System.Collections.Generic;
using LitJson;
using ReduxStyleStatus;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J8 page routing, J13 equipment, J18 rider level: the home scene's managers fed as the boot config
    /// (IndexUI.SendGetConfigRequest), EquipmentUI and the ride's profile messages feed them.</summary>
    [Collection("Unity")]
    public class HomeTests
    {
        readonly GameController m_Game;

        public HomeTests()
        {
            Player.Reset();
            m_Game = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = m_Game;
            // The empty equipmentDict lets SetEquipment-style code add keys without a null check
            // in the tests.
            m_Game.userInfo = new sync_messages.UserInfo { id = 7, nickname = "rider", equipmentDict = new Dictionary<string, sync_messages.UserEquipmentInfo>() };
        }

        [Fact]
        public void IndexPage_ShowsThePageTheReducerNames_OnTheNextFrame()
        {
            m_Game.settingInfo = new SystemSettingInfo();
            m_Game.firstComeIn = false;
            NetworkController.manager = new GameObject("NetworkController").AddComponent<NetworkController>();
            // Instance is cleared so that the IndexPageCtrl created by scene 41's factory becomes
            // the one read back after the frame.
            IndexPageCtrl.Instance = null;
            Player.RegisterScene(41, "IndexPagesTest", () => new GameObject("IndexCanvas").AddComponent<IndexPageCtrl>());
            UnityEngine.SceneManagement.SceneManager.LoadScene(41);
            IndexReducer reducer = GameStatusManager.Inst().GetReducer<IndexReducer>();
            reducer.Reset();
            reducer.SetPerfectUserInfoStatus(false);
            Player.RunFrame();
            IndexPageCtrl page = IndexPageCtrl.Instance;
            Assert.True(page.indexUI.gameObject.activeSelf);
            Assert.False(page.equipUI.gameObject.activeSelf);

            // IndexUI's equipment button.
            reducer.SetShowPage(PageType.Equip);
            Player.RunFrame();
            Assert.True(page.equipUI.gameObject.activeSelf);
            Assert.False(page.indexUI.gameObject.activeSelf);
            Assert.False(page.routeMinMap.gameObject.activeSelf);

            // The route challenge shares the mini-map; the profile panel lies over any page.
            reducer.SetShowPage(PageType.OnLineMatch);
            reducer.SetPerfectUserInfoStatus(true);
            Player.RunFrame();
            Assert.True(page.onLineMatchUI.gameObject.activeSelf);
            Assert.True(page.routeMinMap.gameObject.activeSelf);
            Assert.False(page.equipUI.gameObject.activeSelf);
            // The profile panel is active together with the route page, because
            // SetPerfectUserInfoStatus works independently of SetShowPage.
            Assert.True(page.prefectUserInfo.gameObject.activeSelf);
            // These restore the shared reducer for the tests that run after this one.
            reducer.SetPerfectUserInfoStatus(false);
            reducer.Reset();
        }

        [Fact]
        public void RiderLevel_FromTheConfigsThresholds()
        {
            // IndexUI: experience_levels is 0 followed by each level's end_EXP.
            MemberShip member = m_Game.memberShipInfo;
            // The four thresholds give three levels: 0–99, 100–299 and 300–600.
            member.experience_levels.AddRange(new[] { 0, 100, 300, 600 });

            member.experience = 0;
            MemberShip.LevelStatus s = member.CurrentLevelStatus;
            Assert.Equal(1, s.level);
            Assert.Equal(100, s.next_exp);

            member.experience = 150;
            s = member.CurrentLevelStatus;
            // With 150 experience: the level is 2, which spans 100 to 300, and the next level is
            // 3.
            Assert.Equal(new[] { 2, 100, 300, 150, 3 }, new[] { s.level, s.prev_exp, s.next_exp, s.current_exp, s.next_level });
            // Thresholds count from their lower bound: 100 is already level 2, while 99 is still
            // level 1.
            Assert.Equal(2, member.GetLevel(100));
            Assert.Equal(1, member.GetLevel(99));

            // Past the last threshold: the top level, full, and the stored experience is capped.
            member.experience = 700;
            s = member.CurrentLevelStatus;
            // At 700, which is past 600, the level stays at 3 and next_level equals level. Reading
            // the status caps the stored experience to 600.
            Assert.Equal(new[] { 3, 300, 600, 600, 3 }, new[] { s.level, s.prev_exp, s.next_exp, s.current_exp, s.next_level });
            Assert.Equal(600, member.experience);
            Assert.Equal(3, member.GetLevel(5000));
        }

        [Fact]
        public void Equipment_ConfigItemsDressRiders_AndTheShopListReplacesItself()
        {
            EquipMan equip = m_Game.equipMan;
            // Boot config "equipment": one list per type, addressed by idx in riders' profiles.
            equip.ParseLocalEquip("bicycle", JsonMapper.ToObject("[{\"idx\":1,\"eid\":\"e1\",\"rid\":\"r1\",\"sex\":0,"
                + "\"attribute\":{\"weight\":8,\"posture\":1,\"aerodynamic\":2}},{\"idx\":2,\"eid\":\"e2\",\"rid\":\"r2\",\"sex\":0}]"));
            equip.ParseLocalEquip("dress", JsonMapper.ToObject("[{\"idx\":3,\"eid\":\"d3\",\"rid\":\"dr3\",\"sex\":1}]"));

            sync_messages.UserInfo rider = new sync_messages.UserInfo { id = 9, equipmentDict = new Dictionary<string, sync_messages.UserEquipmentInfo>() };
            equip.SetEquipment("bicycle", 1, rider);
            Assert.Equal("r1", rider.equipmentDict["bicycle"].rid);
            Assert.Equal(8f, rider.equipmentDict["bicycle"].weight);
            equip.SetEquipment("bicycle", 2, rider);
            Assert.Equal("e2", rider.equipmentDict["bicycle"].eid);
            // Item 2 has no attribute block, so aerodynamic drops back to 0 instead of keeping
            // item 1's value of 2.
            Assert.Equal(0f, rider.equipmentDict["bicycle"].aerodynamic);
            // An idx missing from the config leaves the current bicycle (e2) untouched.
            equip.SetEquipment("bicycle", 99, rider);
            Assert.Equal("e2", rider.equipmentDict["bicycle"].eid);
            equip.SetEquipment("dress", 3, rider);
            // Dress items go to dressInfo instead of equipmentDict, and they are made visible.
            Assert.Equal("dr3", rider.dressInfo.rid);
            Assert.True(rider.dressInfo.visible);

            // EquipmentUI: the hall's list, by type, prices and challenge optional.
            string item = "{\"eid\":\"h1\",\"rid\":\"hr1\",\"name\":\"Aero helmet\",\"intro\":\"Fast\",\"season\":2,\"addition\":5,\"state\":1,\"level\":3";
            equip.PraseEquipData(JsonMapper.ToObject("[{\"type\":\"helmet\",\"items\":[" + item
                + ",\"charge\":{\"gold\":{\"original\":500,\"discount\":400}},\"attribute\":{\"weight\":1,\"posture\":0,\"aerodynamic\":3},"
                + "\"challenge\":{\"cid\":\"c1\",\"type\":\"legs\",\"lid\":\"l1\",\"name\":\"Col\",\"symbol\":\"s\"}}," + item + "}]}]"),
                equip.fieldEquipDic);
            List<EquipInfo> helmets = equip.fieldEquipDic["helmet"];
            Assert.Equal(2, helmets.Count);
            Assert.Equal(new[] { 500, 400 }, new[] { helmets[0].goldOriginal, helmets[0].goldDiscount });
            Assert.Equal("l1", helmets[0].challenge.lid);
            // The second helmet has no charge, attribute or challenge. It parses with a gold price
            // of 0 and null for the other two.
            Assert.Equal(0, helmets[1].goldOriginal);
            Assert.Null(helmets[1].attribute);
            Assert.Null(helmets[1].challenge);

            // Parsing a list that only has glasses removes "helmet", so each parse replaces
            // fieldEquipDic instead of merging into it.
            equip.PraseEquipData(JsonMapper.ToObject("[{\"type\":\"glasses\",\"items\":[]}]"), equip.fieldEquipDic);
            Assert.False(equip.fieldEquipDic.ContainsKey("helmet"));
        }
    }
}
