// The scene data of the home's shop and profile pages (equipment, subscription and cash purchase, daily reward and
// activities, avatar, first bike, profile and settings, the questionnaire, service and feedback): the objects the
// code names, the sprite and object arrays of the length it indexes, the templates it clones (kept under a hidden
// "Prefabs" object, as prefab assets are outside the scene) and the panels it opens, which start hidden. Art is blank.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // Templates the pages clone: a hidden holder, so the template itself never runs
        static GameObject Prefabs(GameObject parent)
        {
            Transform t = parent.transform.Find("Prefabs");
            if (t != null) return t.gameObject;
            GameObject p = Child(parent, "Prefabs");
            p.SetActive(false);
            return p;
        }

        static GameObject Hidden(GameObject parent, string name, params Type[] components)
        {
            GameObject go = Child(parent, name, components);
            go.SetActive(false);
            return go;
        }

        // Scene 0: the subscription page kept alive under GameController lists its plans from a card template
        static void PlaceSubscribePlans(GameObject alerts)
        {
            SubscribeUI sub = alerts.transform.Find("SubscribeUI").GetComponent<SubscribeUI>();
            sub.itemContent = Child(sub.gameObject, "itemContent", typeof(HorizontalLayoutGroup)).transform;
            sub.subItemPro = Child(Prefabs(sub.gameObject), "SubscribeItem", typeof(SubscribeItem)).GetComponent<SubscribeItem>();
            Child(sub.subItemPro.gameObject, "originPriceText", typeof(Text), typeof(DeleteLine));
        }

        // The equipment page (placed with the home, see PlaceHome), hidden until opened: five category toggles (bicycle,
        // jerseys, helmet, glasses, dress), the equip button's two backgrounds and the item template
        static void PlaceEquipment(GameObject index)
        {
            GameObject page = index.transform.Find("equipUI").gameObject;
            page.SetActive(false);
            EquipmentUI equip = page.GetComponent<EquipmentUI>();
            index.GetComponent<IndexPageCtrl>().equipUI = equip;
            ToggleGroup types = page.AddComponent<ToggleGroup>();
            string[] names = { "bicycle", "jerseys", "helmet", "glasses", "dress" };
            equip.typeBtns = new Toggle[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                equip.typeBtns[i] = Child(page, names[i] + "Btn", typeof(Toggle)).GetComponent<Toggle>();
                equip.typeBtns[i].group = types;
            }
            GameObject scenes = Child(page, "sceneToggles", typeof(ToggleGroup));
            equip.outBtn = Child(scenes, "outBtn", typeof(Toggle)).GetComponent<Toggle>();
            equip.fieldBtn = Child(scenes, "fieldBtn", typeof(Toggle)).GetComponent<Toggle>();
            equip.outBtn.group = equip.fieldBtn.group = scenes.GetComponent<ToggleGroup>();
            equip.equipBtnBgSprites = new Sprite[2];
            equip.itemPrefab = Child(Prefabs(page), "EquipItem", typeof(Image), typeof(EquipItem)).GetComponent<EquipItem>();
        }

        // The cash purchase dialog: its backdrop is the dialog's own button; it opens when a plan is paid for
        static void PlaceCashBuy(GameObject index)
        {
            GameObject dialog = Hidden(index, "CashBuyUI", typeof(Image), typeof(Button), typeof(CashBuyUI));
            CashBuyUI cash = dialog.GetComponent<CashBuyUI>();
            cash.cashBuyUIObj = dialog;
            index.GetComponent<IndexPageCtrl>().CashBuyUI = cash;
        }

        // The daily reward page (its coin has a normal and an activity sprite) and the activity panel with its item template
        static void PlaceRewardAndActivities(GameObject index, IndexUI indexUI)
        {
            RewardUI reward = Hidden(index, "rewardUI", typeof(RewardUI)).GetComponent<RewardUI>();
            reward.goldSps = new Sprite[2];
            index.GetComponent<IndexPageCtrl>().rewardUI = reward;
            ActivityUI activity = Hidden(indexUI.gameObject, "acticePanel", typeof(ActivityUI)).GetComponent<ActivityUI>();
            activity.item = Child(Prefabs(activity.gameObject), "ActiveItem", typeof(Image), typeof(ActiveItem)).GetComponent<ActiveItem>();
            indexUI.acticePanel = activity;
        }

        // The avatar list (icons from Resources/Res/Avatar, cloned from a template), the first-bike choice (three bikes),
        // the profile completion form, the nickname page, and the settings panel with its personal settings
        static void PlaceProfile(GameObject index, IndexUI indexUI)
        {
            AvatarAlert avatars = Hidden(indexUI.gameObject, "avatarAlert", typeof(AvatarAlert)).GetComponent<AvatarAlert>();
            avatars.itemPrefab = Child(Prefabs(avatars.gameObject), "PlayerIconItem", typeof(PlayerIconItem)).GetComponent<PlayerIconItem>();
            indexUI.avatarAlert = avatars;
            GameObject bikes = Hidden(indexUI.gameObject, "chooseFirstBike", typeof(ChooseFirstBike));
            ChooseFirstBike first = bikes.GetComponent<ChooseFirstBike>();
            first.btns = new List<Button>();
            first.imgs = new List<Image>();
            first.nameTexts = new List<Text>();
            for (int i = 0; i < 3; i++)
            {
                GameObject b = Child(bikes, "bike" + i + "Btn", typeof(Image), typeof(Button));
                first.btns.Add(b.GetComponent<Button>());
                first.imgs.Add(b.GetComponent<Image>());
                first.nameTexts.Add(Child(b, "nameText", typeof(Text)).GetComponent<Text>());
            }
            indexUI.chooseFirstBike = first;
            IndexPageCtrl ctrl = index.GetComponent<IndexPageCtrl>();
            ctrl.prefectUserInfo = Hidden(index, "prefectUserInfo", typeof(PrefectUserInfoUI)).GetComponent<PrefectUserInfoUI>();
            ctrl.changeNamePanel = Hidden(index, "changeNamePanel", typeof(ChangeNamePanel)).GetComponent<ChangeNamePanel>();
            SettingUI setting = Hidden(indexUI.gameObject, "settingUI", typeof(SettingUI)).GetComponent<SettingUI>();
            setting.personalSettingUI = Child(setting.gameObject, "personalSettingUI", typeof(PersonalSettingUI)).GetComponent<PersonalSettingUI>();
            indexUI.settingUI = setting;
        }

        // The ability questionnaire panel (nothing in the code opens it) with its answer template
        static void PlaceQuestions(IndexUI indexUI)
        {
            QuestionUI question = Hidden(indexUI.gameObject, "questionUI", typeof(QuestionUI)).GetComponent<QuestionUI>();
            question.answerItem = Child(Prefabs(question.gameObject), "AnswerItem", typeof(AnswerItem)).GetComponent<AnswerItem>();
            indexUI.questionUI = question;
        }

        // The support page (its message template) and, on it, the feedback form with two topics, the first chosen
        static void PlaceService(GameObject index)
        {
            ServiceUI service = Child(index, "serviceUI", typeof(ServiceUI)).GetComponent<ServiceUI>();
            service.messageItem = Child(Prefabs(service.gameObject), "ServiceMessageItem", typeof(ServiceMessageItem)).GetComponent<ServiceMessageItem>();
            index.GetComponent<IndexPageCtrl>().serviceUI = service;
            GameObject form = Child(service.gameObject, "FeedbackDialog", typeof(FeedbackDialog));
            FeedbackDialog feedback = form.GetComponent<FeedbackDialog>();
            feedback.dia = form;
            feedback.sps = new Sprite[2];
            string[] subjects = { "bug", "advice" };
            for (int i = 0; i < subjects.Length; i++)
            {
                GameObject topic = Child(form, subjects[i] + "Topic", typeof(Image), typeof(FeedbackBtn));
                Child(topic, "Text", typeof(Text)).GetComponent<Text>().text = subjects[i];
                FeedbackBtn btn = topic.GetComponent<FeedbackBtn>();
                btn.dialog = feedback;
                btn.subject = subjects[i];
                btn.selected = i == 0;
            }
        }
    }
}
