// The home scene's pages (scene 1): what their scripts read from the scene file besides the blank references the
// wiring supplies (art is blank): the rider models, the preview camera, the pages' components, sprite lists and
// templates, and the panels that start hidden.
using System;
using System.Reflection;
using UnityEngine;
using UnityStandIn;

namespace GameHost
{
    public static partial class Program
    {
        // the rider model shown on the home (PlayerControl.normalBikeArr, indexed by the rider's sex: 0 female, 1 male),
        // the preview camera that orbits it (SceneUI.indexCameraParent) and the equipment page's purchase-done panel
        static void PlaceHome(GameObject index)
        {
            // the rider stands first in the scene, so its model is chosen before the home's first events refresh shows it
            PlayerControl control = UnityEngine.Object.FindObjectOfType<PlayerControl>();
            control.transform.SetAsFirstSibling();
            control.normalBikeArr = new[] { RiderModel(control.gameObject, "FemaleRider"), RiderModel(control.gameObject, "MaleRider") };
            SceneUI sceneUI = Root("SceneUI", typeof(SceneUI)).GetComponent<SceneUI>();
            sceneUI.indexCameraParent = Child(sceneUI.gameObject, "IndexCameraParent", typeof(PlayerCamera));
            Child(sceneUI.indexCameraParent, "IndexCamera", typeof(Camera));
            sceneUI.playerRootObj = control.gameObject;
            EquipmentUI equip = Child(index, "equipUI", typeof(EquipmentUI)).GetComponent<EquipmentUI>();
            equip.equipBuyFinishUi = Child(equip.gameObject, "equipBuyFinishUi", typeof(EquipBuyFinishUI)).GetComponent<EquipBuyFinishUI>();
            equip.equipBuyFinishUi.gameObject.SetActive(false);
        }

        // the home's menu: IndexUI's buttons lie in its background, which the code hides while the sport-type choice or
        // the first-bike choice shows
        static void PlaceHomeMenu(IndexUI indexUI)
        {
            indexUI.background = Child(indexUI.gameObject, "background");
            foreach (FieldInfo f in typeof(IndexUI).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.FieldType != typeof(UnityEngine.UI.Button)) continue;
                GameObject button = Child(indexUI.background, f.Name, typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
                Child(button, "Text", typeof(UnityEngine.UI.Text));
                f.SetValue(indexUI, button.GetComponent<UnityEngine.UI.Button>());
            }
        }

        // the online page: the solo-route list with its item template (row backgrounds, the elevation chart's image
        // template); the route's leaderboard (opened by the page's next button) with its row template and the group
        // page start hidden; the
        // mini-map the route and event pages share draws the map's roads, one trace each (blank art, a straight line)
        static void PlaceOnlinePage(GameObject index)
        {
            OnLineMatchUI online = Child(index, "onLineMatchUI", typeof(OnLineMatchUI)).GetComponent<OnLineMatchUI>();
            GameObject prefabs = Child(online.gameObject, "Prefabs");
            prefabs.SetActive(false);
            online.selfExerciseUI = Child(online.gameObject, "selfExerciseUI", typeof(SelfExerciseUI));
            SelfExerciseUI self = online.selfExerciseUI.GetComponent<SelfExerciseUI>();
            self.selfExerItem = Child(prefabs, "selfExerItem", typeof(SelfExerItem)).GetComponent<SelfExerItem>();
            self.sprite = new Sprite[2];
            self.imagePrefab = Child(prefabs, "imagePrefab", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.LayoutElement)).GetComponent<UnityEngine.UI.Image>();
            online.routeListUI = Child(online.gameObject, "routeListUI", typeof(RouteListUI));
            online.routeListUI.SetActive(false);
            RouteListUI routeList = online.routeListUI.GetComponent<RouteListUI>();
            routeList.routeListItemPrefab = Child(prefabs, "routeListItem", typeof(RouteListItem)).GetComponent<RouteListItem>();
            // the challenge's confirmation opens when a recorded ride is picked
            routeList.challengeAlert = Child(online.routeListUI, "challengeAlert");
            routeList.challengeAlert.SetActive(false);
            routeList.challengeAlertBackBtn = Child(routeList.challengeAlert, "challengeAlertBackBtn", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            routeList.challengeAlertConfirmBtn = Child(routeList.challengeAlert, "challengeAlertConfirmBtn", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            online.unitMatchUI = Child(online.gameObject, "unitMatchUI", typeof(UnitMatchUI));
            online.unitMatchUI.SetActive(false);
            // the group page's rules page opens from its rules button and closes from its own back button
            UnitMatchUI unit = online.unitMatchUI.GetComponent<UnitMatchUI>();
            unit.rulePage = Hidden(Child(online.unitMatchUI, "rulePage"));
            unit.ruleBackBtn = Child(unit.rulePage, "ruleBackBtn", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            Child(unit.ruleBackBtn.gameObject, "Text", typeof(UnityEngine.UI.Text));

            RouteMinMap map = Child(index, "routeMinMap", typeof(RouteMinMap)).GetComponent<RouteMinMap>();
            map.traces = Traces(map.gameObject);
        }

        // a mini-map's traces (the home's and the ride's): one for each road of the ride's network (RideScene.cs),
        // connecting roads too, as a route names them; below the map until shown
        static RouteMinTrace[] Traces(GameObject map)
        {
            RouteMinTrace[] traces = new RouteMinTrace[RideMainRoutes + s_RideLinks.GetLength(0)];
            for (int i = 0; i < traces.Length; i++)
            {
                RouteMinTrace trace = traces[i] = Child(map, "trace" + (i + 1), typeof(LineRenderer), typeof(RouteMinTrace)).GetComponent<RouteMinTrace>();
                trace.render = trace.GetComponent<LineRenderer>();
                trace.roadId = i + 1;
                trace.totalDistance = 6200;
                trace.render.positionCount = 5;
                for (int j = 0; j < 5; j++) trace.render.SetPosition(j, new Vector3(i * 100 + j * 20, -20, j * 10));
            }
            return traces;
        }

        // the home's event cards (their template with its eight pictures: four for races, four for workouts) and the
        // event detail page, which the cards open (hidden until then): the two places of its sport panel, the surface
        // and map pictures, its step row template (whose badge holds the step number) and the elevation chart's image
        static void PlaceEventPages(GameObject index)
        {
            GameObject prefabs = Child(index, "EventPrefabs");
            prefabs.SetActive(false);
            EventItem card = Child(prefabs, "eventItem", typeof(EventItem)).GetComponent<EventItem>();
            card.sps = new Sprite[8];
            index.GetComponent<IndexPageCtrl>().indexUI.eventItemPrefab = card;
            MatchDetailUI detail = Child(index, "matchDetailUI", typeof(MatchDetailUI)).GetComponent<MatchDetailUI>();
            detail.gameObject.SetActive(false);
            detail.sportPos = new[] { Child(detail.gameObject, "sportPos0").transform, Child(detail.gameObject, "sportPos1").transform };
            detail.surfaceSprite = new Sprite[2];
            detail.mapSprites = new Sprite[2];
            detail.prefab = StepRow(prefabs, "workoutStepItem");
            detail.imagePrefab = Child(prefabs, "imagePrefab", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.LayoutElement)).GetComponent<UnityEngine.UI.Image>();
        }

        // the competitions page: its list's scroll control, the challenge and series tabs' lists and item templates, the
        // stage and rank row templates (medal pictures bronze, silver, gold); the introduction, sign-up, rank, detail and
        // reward panels, the notice and the disclaimer start hidden (their openers show them); the detail's rank list
        // rolls on drag.
        // The challenges' art (blank) is in the downloaded bundle, one prefab a challenge symbol.
        static void PlaceCompetitionPage(GameObject index)
        {
            CompetitionBasicUI comp = Child(index, "competitionUI", typeof(UnityEngine.UI.ScrollRect), typeof(ScrollCtrl), typeof(CompetitionBasicUI)).GetComponent<CompetitionBasicUI>();
            GameObject prefabs = Child(comp.gameObject, "Prefabs");
            prefabs.SetActive(false);
            comp.compItem = Child(prefabs, "compItem", typeof(CompetitionItem)).GetComponent<CompetitionItem>();
            comp.basicItem = Child(prefabs, "basicItem", typeof(BasicItem)).GetComponent<BasicItem>();
            // each list lies in its tab's panel
            comp.competitionPanel = Child(comp.gameObject, "competitionPanel");
            comp.compItemParent = Child(comp.competitionPanel, "compItemParent").transform;
            comp.basicPanel = Child(comp.gameObject, "basicPanel", typeof(BasicPanel)).GetComponent<BasicPanel>();
            comp.basicParent = Child(comp.basicPanel.gameObject, "basicParent").transform;
            comp.introducePanel = Hidden(Child(comp.gameObject, "introducePanel", typeof(IntroducePanel))).GetComponent<IntroducePanel>();
            comp.registPanel = Hidden(Child(comp.gameObject, "registPanel", typeof(RegistPanel))).GetComponent<RegistPanel>();
            comp.rankPanel = Hidden(Child(comp.gameObject, "rankPanel", typeof(RankPanel))).GetComponent<RankPanel>();
            comp.noticePanelObj = Hidden(Child(comp.gameObject, "noticePanelObj"));
            comp.disclaimerObj = Hidden(Child(comp.gameObject, "disclaimerObj"));
            ComBasicDetail detail = comp.detailPanel = Hidden(Child(comp.gameObject, "detailPanel", typeof(ComBasicDetail))).GetComponent<ComBasicDetail>();
            detail.rankScroll = Child(detail.gameObject, "rankScroll", typeof(UnityEngine.UI.ScrollRect), typeof(ForeverRoll)).GetComponent<UnityEngine.UI.ScrollRect>();
            detail.medalSprites = new Sprite[3];
            detail.legItem = Child(prefabs, "legItem", typeof(LegItem)).GetComponent<LegItem>();
            detail.legItem.medalSprites = new Sprite[3];
            detail.legRankItem = Child(prefabs, "legRankItem", typeof(LegRankItem)).GetComponent<LegRankItem>();
            detail.legRankItem.medalSprites = new Sprite[3];
            detail.SelfLegRankItem = Child(detail.gameObject, "SelfLegRankItem", typeof(LegRankItem)).GetComponent<LegRankItem>();
            detail.SelfLegRankItem.medalSprites = new Sprite[3];
            detail.medalRuleObj = Hidden(Child(detail.gameObject, "medalRuleObj"));
            detail.compRwardPanel = Hidden(Child(detail.gameObject, "compRwardPanel", typeof(CompRwardPanel))).GetComponent<CompRwardPanel>();
            // the rank tab, hidden until its tab button opens it (and fills the rider's own row): it holds the button that
            // fetches the ranks about that row
            detail.rankObj = Hidden(Child(detail.gameObject, "rankObj"));
            detail.rankBtn = Child(detail.rankObj, "rankBtn", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
            Child(detail.rankBtn.gameObject, "Text", typeof(UnityEngine.UI.Text));

            if (!s_CompetitionArt)
            {
                s_CompetitionArt = new GameObject("CompetitionArt");
                s_CompetitionArt.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(s_CompetitionArt);
                foreach (string symbol in new[] { "lake", "hill" })
                {
                    CompetionRes res = Child(s_CompetitionArt, symbol, typeof(CompetionRes)).GetComponent<CompetionRes>();
                    res.detailSp = new Texture2D(1, 1);
                    Player.RegisterBundleAsset("Assets/_AB/Competition/" + symbol + ".prefab", res.gameObject);
                }
            }
        }

        static GameObject s_CompetitionArt;

        static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        // the workouts page: the category list with its card and category-toggle templates; the course detail (it reads
        // the picked course, so it starts hidden), its lesson row and lesson-page toggle templates; the steps list and the
        // rank list start hidden (the page shows them by its status)
        static void PlaceWorkoutPage(GameObject index)
        {
            WorkoutUI workout = Child(index, "workoutUI", typeof(WorkoutUI)).GetComponent<WorkoutUI>();
            GameObject prefabs = Child(workout.gameObject, "Prefabs");
            prefabs.SetActive(false);
            WorkoutCatUI cat = workout.workCatUI = Child(workout.gameObject, "workCatUI", typeof(WorkoutCatUI)).GetComponent<WorkoutCatUI>();
            cat.workoutPrefab = Child(prefabs, "workoutCatItem", typeof(WorkoutCatItem)).GetComponent<WorkoutCatItem>();
            cat.topTogglePrefab = Child(prefabs, "catToggle", typeof(CustomToggle)).GetComponent<CustomToggle>();
            WorkoutDetailUI detail = workout.workDetailUI = Hidden(Child(workout.gameObject, "workDetailUI", typeof(WorkoutDetailUI))).GetComponent<WorkoutDetailUI>();
            detail.detailPrefab = Child(prefabs, "workoutDetailItem", typeof(WorkoutDetailItem)).GetComponent<WorkoutDetailItem>();
            detail.stepToggle = Child(prefabs, "stepToggle", typeof(CustomToggle)).GetComponent<CustomToggle>();
            workout.workoutStepUI = Hidden(Child(workout.gameObject, "workoutStepUI", typeof(WorkoutStepUI))).GetComponent<WorkoutStepUI>();
            workout.workoutStepUI.ridingStepItem = StepRow(prefabs, "stepItem");
            workout.workoutRankUI = Hidden(Child(workout.gameObject, "workoutRankUI", typeof(WorkoutRankUI))).GetComponent<WorkoutRankUI>();
        }

        // a workout step's row: its badge holds the step's number
        static IndexWorkoutStepItem StepRow(GameObject parent, string name)
        {
            IndexWorkoutStepItem row = Child(parent, name, typeof(IndexWorkoutStepItem)).GetComponent<IndexWorkoutStepItem>();
            row.leftImg = Child(row.gameObject, "leftImg", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            Child(row.leftImg.gameObject, "indexText", typeof(UnityEngine.UI.Text));
            return row;
        }

        // a rider as the ride's bike prefab is built, shown only (its ride scripts off) and hidden until the home shows it:
        // the bike's four gear slots, the normal model and the dress model's place
        static MBikeStyle RiderModel(GameObject parent, string name)
        {
            GameObject rider = Child(parent, name, typeof(FixRouteControl), typeof(MBike), typeof(MBikeStyle));
            rider.SetActive(false);
            rider.GetComponent<FixRouteControl>().enabled = false;
            rider.GetComponent<MBike>().enabled = false;
            MBikeStyle style = rider.GetComponent<MBikeStyle>();
            style.selfBike = rider.GetComponent<MBike>();
            style.selfBikeCtrl = rider.GetComponent<FixRouteControl>();
            style.normalBikeModel = Child(rider, "normalBikeModel", typeof(Animator));
            style.currentBike = Child(style.normalBikeModel, "bike", typeof(BikePlaceHolder)).GetComponent<BikePlaceHolder>();
            foreach (string slot in new[] { "bicycle", "helmet", "glasses", "jerseys" })
                style.currentBike.gameObject.AddComponent<AccessoryChanger>().type = slot;
            return style;
        }
    }
}
