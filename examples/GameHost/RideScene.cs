// The ride scene (2, "RidingScene"): what its scene file holds besides references (art is blank). The road network
// RouteNet carries (the routes 1-16 that BikeManager.InitRouteMatrix links, and the connecting roads that join their
// ends; each route's shape is Resources/Maps/<id>), the bike prefabs BikeManager instantiates, and the HUD prefab
// GameUIControl it instantiates, laid out with its parts as the HUD code reads them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // The links InitRouteMatrix makes for scene 2 (route, direction, next route, its direction; 1 = forward), each
        // through one connecting road. A link whose reverse is listed before it shares that one's road.
        static readonly int[,] s_RideLinks =
        {
            { 1, 1, 15, 0 }, { 15, 0, 4, 0 }, { 4, 0, 2, 1 }, { 2, 1, 6, 1 }, { 6, 1, 11, 0 }, { 11, 0, 16, 1 }, { 16, 1, 10, 0 },
            { 10, 0, 1, 1 }, { 14, 0, 1, 0 }, { 14, 1, 6, 1 }, { 3, 1, 12, 1 }, { 12, 1, 5, 1 }, { 5, 1, 7, 0 }, { 3, 0, 16, 0 },
            { 7, 0, 15, 0 }, { 8, 0, 5, 0 }, { 8, 1, 12, 1 }, { 9, 1, 13, 1 }, { 9, 0, 3, 1 }, { 13, 1, 9, 0 },
        };
        const int RideMainRoutes = 16;

        /// <summary>The routes on RouteNet: 1-16, then one connecting road (blendStartAndEnd) for each link, each
        /// joining the end a route is left by to the end the next one is entered at.</summary>
        static void PlaceRideRoads(RouteNet net)
        {
            List<CatmullRomSpline> routes = new List<CatmullRomSpline>();
            for (int id = 1; id <= RideMainRoutes; id++) routes.Add(Road(net, id, false));
            for (int i = 0; i < s_RideLinks.GetLength(0); i++)
            {
                CatmullRomSpline from = routes[s_RideLinks[i, 0] - 1], to = routes[s_RideLinks[i, 2] - 1];
                bool fromDir = s_RideLinks[i, 1] == 1, toDir = s_RideLinks[i, 3] == 1;
                if (Array.Exists(fromDir ? from.forwardConnections : from.backwardConnections, rc => rc.toRoute.isConnectedRoad
                    && (rc.toRouteDirection ? rc.toRoute.forwardConnections : rc.toRoute.backwardConnections)[0].toRoute == to
                    && (rc.toRouteDirection ? rc.toRoute.forwardConnections : rc.toRoute.backwardConnections)[0].toRouteDirection == toDir)) continue;
                CatmullRomSpline road = Road(net, routes.Count + 1, true);
                routes.Add(road);
                road.forwardConnections = new[] { new RouteConnection { toRoute = to, toRouteDirection = toDir } };
                road.backwardConnections = new[] { new RouteConnection { toRoute = from, toRouteDirection = !fromDir } };
                Connect(from, fromDir, road, true);
                Connect(to, !toDir, road, false);
            }
            net.allRoutes = routes.ToArray();
        }

        static CatmullRomSpline Road(RouteNet net, int id, bool connecting)
        {
            CatmullRomSpline road = Child(net.gameObject, "Route" + id, typeof(CatmullRomSpline)).GetComponent<CatmullRomSpline>();
            road.id = id;
            road.__roadName = "Route" + id;
            road.blendStartAndEnd = connecting;
            road.forwardConnections = new RouteConnection[0];
            road.backwardConnections = new RouteConnection[0];
            return road;
        }

        // Riding `route` in direction `dir` reaches the end where `road` (entered in roadDir) starts.
        static void Connect(CatmullRomSpline route, bool dir, CatmullRomSpline road, bool roadDir)
        {
            RouteConnection rc = new RouteConnection { toRoute = road, toRouteDirection = roadDir };
            if (dir) route.forwardConnections = Append(route.forwardConnections, rc);
            else route.backwardConnections = Append(route.backwardConnections, rc);
        }

        static RouteConnection[] Append(RouteConnection[] list, RouteConnection rc)
        {
            RouteConnection[] longer = new RouteConnection[list.Length + 1];
            list.CopyTo(longer, 0);
            longer[list.Length] = rc;
            return longer;
        }

        /// <summary>The bike prefabs (0 for sex 1, 1 otherwise) and the HUD prefab, kept in an inactive holder as
        /// prefabs are kept out of the scene.</summary>
        static void PlaceRidePrefabs(BikeManager bikes)
        {
            GameObject prefabs = Root("RidePrefabs");
            prefabs.SetActive(false);
            bikes.bikePrefabs = new[] { Bike(prefabs, "BikeFemale"), Bike(prefabs, "BikeMale") };
            GameUIControl hud = PlaceHud(prefabs);
            bikes.gameUIPrefab = hud;
            // the list rows the HUD clones
            hud.roadChallengeUI.roadRankItem = Child(prefabs, "RoadRankItem", typeof(Image), typeof(RoadRankItem)).GetComponent<RoadRankItem>();
            // an event's rank rows: the rank badge holds the rank's number
            EventRankItem eventRank = hud.allButtonUI.rankItem = Child(prefabs, "EventRankItem", typeof(Image), typeof(EventRankItem)).GetComponent<EventRankItem>();
            eventRank.rankImg = Child(eventRank.gameObject, "rankImg", typeof(Image)).GetComponent<Image>();
            Child(eventRank.rankImg.gameObject, "rankNumText", typeof(Text));
            hud.messageAlertUI.messageItem = Child(prefabs, "MessageItem", typeof(Image), typeof(CanvasGroup), typeof(MessageItem)).GetComponent<MessageItem>();
            // its icons and colours as the messages index them (icon 1 or 2, colour 0 or 2)
            hud.messageAlertUI.messageItem.sps = new Sprite[3];
            hud.messageAlertUI.messageItem.colors = new Color[3];
            // the prefabs the ride loads from Resources: the riders' map icon and the empty chart the result pages draw in
            UnityStandIn.Player.RegisterResource("MapBikeIcon", Child(prefabs, "MapBikeIcon", typeof(BikeMapIcon)));
            UnityStandIn.Player.RegisterResource("Chart/EmptyGraph", Child(prefabs, "EmptyGraph", typeof(WMG_Axis_Graph)));
        }

        static FixRouteControl Bike(GameObject prefabs, string name)
        {
            GameObject bike = Child(prefabs, name, typeof(FixRouteControl), typeof(MBike), typeof(BikeCollisionStatus), typeof(MBikeStyle));
            // the start and stop sounds (blank)
            bike.GetComponent<FixRouteControl>().onOffMusic = new AudioClip[2];
            // where the cameras look from
            Child(bike, "EyePosition");
            Child(bike, "EyeCameraPos");
            // the normal bike model carries the rider's animator, which the bike takes back when no dress is worn
            bike.GetComponent<MBikeStyle>().normalBikeModel = Child(bike, "normalBikeModel", typeof(Animator));
            // the dress model slot holds its resource settings; the normal bike shows until a dress is worn
            GameObject dress = Child(bike, "dressBikeModel", typeof(EquipResource));
            dress.SetActive(false);
            bike.GetComponent<MBikeStyle>().dressBikeModel = dress;
            return bike.GetComponent<FixRouteControl>();
        }

        /// <summary>The HUD prefab: GameUIControl on a canvas with its panels. The panels the code opens (device
        /// pairing, training, settings, the subscription tip, event reminders) start hidden; each result page stands
        /// behind its CanvasGroup, which the code fades in (the quit of a route shows its page without the panel's
        /// own fade, so the panel's group starts shown).</summary>
        static GameUIControl PlaceHud(GameObject prefabs)
        {
            GameObject hud = Child(prefabs, "GameUIControl", typeof(Canvas), typeof(CanvasScaler), typeof(GameUIControl));
            GameUIControl ui = hud.GetComponent<GameUIControl>();

            GameObject device = Child(hud, "deviceUI", typeof(DeviceUICtrl));
            ui.deviceUI = device.GetComponent<DeviceUICtrl>();
            ui.deviceUI.DeviceTypeItem = Child(device, "DeviceTypeItem", typeof(Image), typeof(Button), typeof(Device.DeviceTypeItem)).GetComponent<Device.DeviceTypeItem>();
            ui.deviceUI.DeviceTypeItem.searchBgSps = new Sprite[2];
            ui.deviceUI.noDevicePrompts = new[] { Child(device, "noDevicePrompt0"), Child(device, "noDevicePrompt1") };
            device.SetActive(false);

            ui.nearByUI = Child(hud, "nearByUI", typeof(NearByUI)).GetComponent<NearByUI>();
            GameObject data = Child(hud, "ridingDataUI", typeof(Image), typeof(Button), typeof(RidingDataUI));
            ui.ridingDataUI = data.GetComponent<RidingDataUI>();
            ui.ridingDataUI.tipImgs = new[] { Child(data, "tipImg0", typeof(Image)).GetComponent<Image>(), Child(data, "tipImg1", typeof(Image)).GetComponent<Image>() };
            ui.ridingSettingUI = Child(hud, "ridingSettingUI", typeof(RidingSettingUI)).GetComponent<RidingSettingUI>();
            ui.ridingSettingUI.powerSwitchSprites = new Sprite[2];
            ui.ridingSettingUI.menuSps = new Sprite[2];
            ui.messageAlertUI = Child(hud, "messageAlertUI", typeof(MessageAlertUI)).GetComponent<MessageAlertUI>();
            // the message stack, laid out in a column (a workout's ride aligns it to the top left)
            ui.messageAlertUI.messegeAlertParent = Child(ui.messageAlertUI.gameObject, "messegeAlertParent", typeof(VerticalLayoutGroup)).transform;
            ui.gameAlert = Child(hud, "gameAlert", typeof(GameAlertUI)).GetComponent<GameAlertUI>();

            // the mini-map: the route map under a holder the map UI moves, found by its tag
            GameObject map = Child(hud, "ridingMapUI", typeof(RidingMapUI));
            ui.ridingMapUI = map.GetComponent<RidingMapUI>();
            ui.ridingMapUI.compSps = new Sprite[2];
            GameObject minMap = Child(Child(map, "MiniMapHolder"), "RouteMinMap", typeof(RouteMinMap));
            minMap.tag = "Map";
            minMap.GetComponent<RouteMinMap>().traces = Traces(minMap);

            GameObject road = Child(hud, "roadChallengeUI", typeof(RoadChallengeUI));
            ui.roadChallengeUI = road.GetComponent<RoadChallengeUI>();
            ui.roadChallengeUI.selfRankItem = Child(road, "selfRankItem", typeof(Image), typeof(RoadRankItem)).GetComponent<RoadRankItem>();
            GameObject changer = Child(road, "routeChanger", typeof(CanvasGroup), typeof(RouteChanger));
            ui.roadChallengeUI.routeChanger = changer.GetComponent<RouteChanger>();
            changer.GetComponent<RouteChanger>().btns = new List<ChooseRoadBtn> { RoadButton(changer, 0), RoadButton(changer, 1), RoadButton(changer, 2) };

            GameObject training = Child(hud, "trainingUI", typeof(TrainingUI));
            ui.trainingUI = training.GetComponent<TrainingUI>();
            ui.trainingUI.realTimeChartParent = Child(training, "realTimeChartParent", typeof(Image)).transform;
            // the team voice-link panel with its parts, shown by ShowMicroUI only
            GameObject mic = ui.trainingUI.micingUI = Child(training, "micingUI");
            ui.trainingUI.micnameText = Child(mic, "micnameText", typeof(Text)).GetComponent<Text>();
            ui.trainingUI.micstatusText = Child(mic, "micstatusText", typeof(Text)).GetComponent<Text>();
            ui.trainingUI.miccloseBtn = Child(mic, "miccloseBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            ui.trainingUI.micfillImg = Child(mic, "micfillImg", typeof(Image)).GetComponent<Image>();
            mic.SetActive(false);
            training.SetActive(false);

            GameObject result = Child(hud, "playerResultUI", typeof(CanvasGroup), typeof(PlayerResultUI));
            ui.playerResultUI = result.GetComponent<PlayerResultUI>();
            ui.playerResultUI.roadResultUI = Page<RoadResultUI>(result, "roadResultUI");
            ui.playerResultUI.playerResultDataUI = Page<PlayerResultDataUI>(result, "playerResultDataUI");
            ui.playerResultUI.trainingResultUI = Page<TrainingResultUI>(result, "trainingResultUI");
            ui.playerResultUI.compResultUI = Page<CompResultUI>(result, "compResultUI");
            PlayerResultDataUI resultData = ui.playerResultUI.playerResultDataUI;
            resultData.charts = new[] { Page<CanvasGroup>(result, "powerChart"), Page<CanvasGroup>(result, "heartChart"), Page<CanvasGroup>(result, "cadenceChart") };
            // each chart's own x axis and its extra items; the four power-duration dots and their values, animated
            resultData.customXAxis = Array.ConvertAll(resultData.charts, c => Child(c.gameObject, "customXAxis").transform);
            resultData.addAxisItem = Array.ConvertAll(resultData.charts, c => Child(c.gameObject, "addAxisItem"));
            foreach (GameObject end in resultData.addAxisItem) Child(end, "Text", typeof(Text));
            resultData.axisItem = Child(prefabs, "AxisItem", typeof(LayoutElement), typeof(Image));
            Child(resultData.axisItem, "Text", typeof(Text));
            resultData.dots = new List<Image>();
            resultData.powerTexts = new List<Text>();
            for (int i = 0; i < 4; i++)
            {
                resultData.dots.Add(Child(resultData.gameObject, "dot" + i, typeof(Image), typeof(Animator)).GetComponent<Image>());
                resultData.powerTexts.Add(Child(resultData.gameObject, "powerDotText" + i, typeof(Text), typeof(Animator)).GetComponent<Text>());
            }

            ui.matchRemindUI = Child(hud, "matchRemindUI", typeof(MatchRemindUI)).GetComponent<MatchRemindUI>();
            ui.matchRemindUI.gameObject.SetActive(false);
            ui.competitionUI = Child(hud, "competitionUI", typeof(CompetitionUI)).GetComponent<CompetitionUI>();
            // the stage's elevation chart, which moves the stage's road data along the ride: a scroll view holding the
            // chart and the checkpoints' icons (cloned from a prefab), and the checkpoint's time panel, shown on reaching one
            CompChart chart = Child(ui.competitionUI.gameObject, "compChart", typeof(CompChart)).GetComponent<CompChart>();
            chart.chartSc = Child(chart.gameObject, "chartSc", typeof(ScrollRect)).GetComponent<ScrollRect>();
            chart.content = chart.chartSc.content = (RectTransform)Child(chart.chartSc.gameObject, "content").transform;
            chart.chartItem = Child(chart.content.gameObject, "chartItem", typeof(Image), typeof(LayoutElement), typeof(CompChartItem)).GetComponent<CompChartItem>();
            chart.chartItem.image = chart.chartItem.GetComponent<Image>();
            chart.chartItem.layoutElement = chart.chartItem.GetComponent<LayoutElement>();
            chart.checkPointIconPrefab = Child(prefabs, "CheckPointIcon", typeof(Image)).GetComponent<Image>();
            chart.checkPoint = Child(chart.gameObject, "checkPoint", typeof(CheckPointItem)).GetComponent<CheckPointItem>();
            chart.checkPoint.gameObject.SetActive(false);
            ui.eventMatchUI = Child(hud, "eventMatchUI");
            ui.allButtonUI = Child(hud, "allButtonUI", typeof(AllButtonUI)).GetComponent<AllButtonUI>();
            ui.allButtonUI.aiRidingSprite = new Sprite[2];
            ui.allButtonUI.micSprite = new Sprite[2];
            ui.limitUI = Child(hud, "limitUI", typeof(LimitUI)).GetComponent<LimitUI>();
            ui.systemSettingUI = Child(hud, "systemSettingUI", typeof(SystemSettingUI)).GetComponent<SystemSettingUI>();
            ui.systemSettingUI.gameObject.SetActive(false);
            ui.subscribeTipUI = Child(hud, "subscribeTipUI", typeof(SubscribeTipUI)).GetComponent<SubscribeTipUI>();
            ui.subscribeTipUI.gameObject.SetActive(false);
            return ui;
        }

        static ChooseRoadBtn RoadButton(GameObject changer, int i)
        {
            ChooseRoadBtn b = Child(changer, "chooseRoadBtn" + i, typeof(Image), typeof(Button), typeof(ChooseRoadBtn)).GetComponent<ChooseRoadBtn>();
            b.directionSprites = new Sprite[2];
            b.bgSprites = new Sprite[2];
            return b;
        }

        // A result page: shown by fading its CanvasGroup in.
        static T Page<T>(GameObject parent, string name) where T : Component
        {
            GameObject page = Child(parent, name, typeof(CanvasGroup));
            Hide(page.GetComponent<CanvasGroup>());
            return page.GetComponent<T>() ?? page.AddComponent<T>();
        }

        static void Hide(CanvasGroup cg)
        {
            cg.alpha = 0;
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        /// <summary>The sky LightSwitch reads the hour from.</summary>
        static void PlaceRideSky()
        {
            Root("Sky", typeof(TOD_Sky));
        }
    }
}
