/*
 * Plain data for the IndexStatus slice: page choice, panel visibility flags, new-item dot flags,
 * service messages and the dress shown. Fields are public and are changed by IndexReducer, which
 * bumps the version after most writes; nothing in this class enforces that.
 */
using System.Collections.Generic;
using UnityEngine;
using FormationBody;

namespace ReduxStyleStatus{
    public class IndexDressInfo{
        public string eid;
        public string rid;
        public string name;
        public string current; // equip current dress id
        public IndexDressShowType showType;
    }

    public class IndexStatus: GameStatusBase{
        public PageType pageType = PageType.Index;
        public bool showPerfectUser = false;
        public bool showSportsAbilityUI = false;
        public SportsAbilityPageType showSportsAbilityPage = SportsAbilityPageType.sportsInputTip;
        public bool showAvatar = false;
        public bool showSportType = false;
        public bool showDeviceType = false;
        public bool showActive = false;
        public bool showExchange = false;
        public bool showSetting = false;
        public bool showQuestionUI = false;
        public bool showSettingSystem = false;
        public bool showDevice = false;
        public bool hasLoadedConfig = false;
        public bool loadedConfigError = false;
        public bool showSelectFirstBike = false;
        /// <summary>
        /// Null means no icon is chosen; Reset sets it back to null.
        /// </summary>
        public PlayerIconItem selectedIcon = null;
        public bool newEquip = false;
        public bool newGoldAward = false;
        public bool newGood = false;
        public bool newActive = false;
        public bool newRece = false;
        /// <summary>
        /// Grows by one entry per ParseServiceItem call; no method in these files removes entries.
        /// </summary>
        public List<ServiceMessageInfo> customMessageList = new List<ServiceMessageInfo>();
        public SubscribeState subscribeState = SubscribeState.Show;
        public bool isAwardActivity = false;
        public IndexDressInfo indexDressInfo = new IndexDressInfo();
        public bool freshCard = false;
        /// <summary>
        /// Has no initializer, so it starts at the enum's default value.
        /// </summary>
        public EventInfoType eventInfoType;

        /// <summary>
        /// The parent is the root GameStatus, so version bumps here reach the root.
        /// </summary>
        public IndexStatus(GameStatusBase p): base(p){

        }
    }
}
