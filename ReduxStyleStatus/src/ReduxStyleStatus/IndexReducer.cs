/*
 * Changes and reads the IndexStatus slice of the shared state. Most setters assign one or two
 * fields and then call IncreaseVersion, which also bumps the root GameStatus, so watching
 * UIComponents see the change on their next isDirty check. The slice is looked up once, in the
 * constructor, through the manager singleton.
 */
using UnityEngine;
using FormationBody;


namespace ReduxStyleStatus{
    public class IndexReducer : RootReducer{
        private IndexStatus status;
        /// <summary>
        /// Runs inside GetReducer through Activator, where Inst returns the manager that already
        /// exists, so this binds to the same tree that GetReducer assigns afterwards.
        /// </summary>
        public IndexReducer(){
            statusManager = GameStatusManager.Inst();
            status = statusManager.status.indexStatus;
        }

        /// <summary>
        /// Hides RootReducer.GetCurrentStatus and returns only the index slice, not the root.
        /// </summary>
        public IndexStatus GetCurrentStatus(){
            return status;
        }

        public void SetShowPage(PageType t){
            status.pageType = t;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Unlike most setters, this does not bump the version, so watchers notice the new type
        /// only after some other change bumps it.
        /// </summary>
        public void SetEventType(EventInfoType type){
            status.eventInfoType = type;
        }

        public void SetSubscribeSate(SubscribeState t){
            status.subscribeState = t;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Maps each dot type to its flag; any value not listed leaves the result false.
        /// </summary>
        public bool GetDotStatus(DotType t){
            var result = false;
            switch(t){
                case DotType.Equip:
                    result = status.newEquip;
                    break;
                case DotType.Reward:
                    result = status.newGoldAward;
                    break;
                case DotType.Shop:
                    result = status.newGood;
                    break;
                case DotType.Activity:
                    result = status.newActive;
                    break;
                case DotType.Subscribe:
                    result = status.newRece;
                    break;
            }
            return result;
        }

        public void SetDotStatus(DotType t, bool s){
            // The bump comes before the assignment, but watchers only compare versions later, so
            // they still see the new flag.
            status.IncreaseVersion();
            switch(t){
                case DotType.Equip:
                    status.newEquip = s;
                    break;
                case DotType.Reward:
                    status.newGoldAward = s;
                    break;
                case DotType.Shop:
                    status.newGood = s;
                    break;
                case DotType.Activity:
                    status.newActive = s;
                    break;
                case DotType.Subscribe:
                    status.newRece = s;
                    break;
            }
        }

        public void ChangeIndexDressInfo(IndexDressInfo info){
            status.indexDressInfo = info;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Expects the keys content, replyer and timestamp, cast to string, int and long. Each call
        /// appends a new message, so the same payload parsed twice is stored twice.
        /// </summary>
        public void ParseServiceItem(LitJson.JsonData data){
            ServiceMessageInfo info = new ServiceMessageInfo();
            info.content = (string)data["content"];
            info.replayer = (int)data["replyer"];
            info.timeStamp = (long)data["timestamp"];
            status.customMessageList.Add(info);
            status.IncreaseVersion();
        }

        public void SetActivityStatus(bool s){
            status.isAwardActivity = s;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Defaults to true, so a call with no argument sets the card flag.
        /// </summary>
        public void FreshCardStatus(bool s=true){
            Debug.Log("freshCard" + s.ToString());
            status.freshCard = s;
            status.IncreaseVersion();
        }

        public void SetSelectFirstBikeStatus(bool s){
            status.showSelectFirstBike = s;
            status.IncreaseVersion();
        }


        public void SetPerfectUserInfoStatus(bool s){
            status.showPerfectUser = s;
            status.IncreaseVersion();
        }


        /// <summary>
        /// Opening without a page type sets the page to sportsInputTip.
        /// </summary>
        public void SetSportsTestUIStatus(bool s, SportsAbilityPageType type = SportsAbilityPageType.sportsInputTip){
            status.showSportsAbilityUI = s;
            status.showSportsAbilityPage = type;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Sets the flag without bumping the version, as SetEventType does.
        /// </summary>
        public void SetExchangeUIStatus(bool s){
            status.showExchange = s;
        }

        public void SetAvatarPanelStatus(bool s){
            status.showAvatar = s;
            status.IncreaseVersion();
        }

        public void SetSportTypePanelStatus(bool s){
            status.showSportType = s;
            status.IncreaseVersion();
        }

        public void SetDeviceTypePanelStatus(bool s){
            status.showDeviceType = s;
            status.IncreaseVersion();
        }

        public void SetActivePanelStatus(bool s){
            status.showActive = s;
            status.IncreaseVersion();
        }

        public void SetSettingStatus(bool s, bool isSystem = false){
            status.showSetting = s;
            status.showSettingSystem = isSystem;
            status.IncreaseVersion();
        }

        public void SetQuestionUIStatus(bool s){
            status.showQuestionUI = s;
            status.IncreaseVersion();
        }

        public void SetDeviceStatus(bool s){
            status.showDevice = s;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Bumps the version with no field change, so each watcher's next isDirty read returns
        /// true.
        /// </summary>
        public void Refresh(){
            status.IncreaseVersion();
        }

        /// <summary>
        /// Passing only loaded clears any earlier error flag, since loadError defaults to false.
        /// </summary>
        public void SetLoadedConfigStatus(bool loaded, bool loadError = false){
            status.hasLoadedConfig = loaded;
            status.loadedConfigError = loadError;
            status.IncreaseVersion();
        }

        /// <summary>
        /// Returns to the Index page, closes the avatar, sport type and device type panels, and
        /// clears the icon. Other flags such as dots, settings and messages keep their values.
        /// </summary>
        public void Reset(){
            status.pageType = PageType.Index;
            status.showAvatar = false;
            status.showSportType = false;
            status.showDeviceType = false;
            status.selectedIcon = null;
            status.IncreaseVersion();
        }
    }
}
