using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using sync_messages;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

#if UNITY_ANDROID
using UnityEngine.Android;
#endif

using Utils;
using DG.Tweening;
using LitJson;
using System.Text.RegularExpressions;

namespace ReduxStyleStatus
{
    public class Rolling
    {
        public int rid;
        public string title;
        public string content;
        public float interval;
        public long endtime;
    }

    public class Typhon
    {
        public string name;
        public long timestamp;
        public string content;
    }

    public class CommonStatus : GameStatusBase
    {
        public CircularBuffer<Typhon> typhons = new CircularBuffer<Typhon>(50);

        public CommonStatus(GameStatusBase b) : base(b) {}

    }

    public class CommonMsgReducer : RootReducer
    {
        CommonStatus status;

        public CommonMsgReducer()
        {
            statusManager = GameStatusManager.Inst();
            status = statusManager.status.commonStatus;
        }

        public CommonStatus GetCurrentStatus()
        {
            return status;
        }

        public void AddedOneTyphons(string name, long timestamp, string content)
        {
            Typhon t = new Typhon();
            t.name = name;
            t.timestamp = timestamp;
            t.content = content;
            status.typhons.PushBack(t);
            status.IncreaseVersion();
        }

        public void Clear()
        {
            while(status.typhons.Size > 0)
            {
                status.typhons.PopFront();
            }
            status.IncreaseVersion();
        }
    }

    public class CustomServiceInfo
    {
        public string content;
        public string nickname;
        public long time;
        public int replyer;
        public uint uid;
    }

    public class HomePageStatus : GameStatusBase
    {
        public string[] gameModeHints = { "敬请期待", "敬请期待", "敬请期待", "敬请期待" };
        public string nickname;
        public string titleInUse;
        public int task;
        public long wid;
        public bool showCodeAlert;
        public bool antSignal
        {
            get
            {
                return BLEBridge.deviceMan.DeviceAvailable;
            }
        }

        List<string> __device__list;
        float __time;

        public List<string> deviceList
        {
            get
            {
                if (__device__list == null)
                    __device__list = new List<string>();

                if (Time.realtimeSinceStartup - __time < 5.0f)
                    return __device__list;

                __time = Time.realtimeSinceStartup;
                __device__list.Clear();
                foreach(var item in BLEBridge.deviceMan.devices.Values)
                {
                    if (item == null) continue;
                    ANTPlusChannel c = item.GetChannel();

                    string name =
                        GameController.manager.GetDeviceManuInfo(item.deviceNum, c.DeviceTypeID,
                        c.manufacturerID, c.modelNumber);

                    if(name == string.Empty)
                    {
                        name = GameController.manager.GetTypeName(item.type);
                    }
                    name = name + item.deviceNum.ToString() + "-" + item.transmitType.ToString();
                    __device__list.Add(name);
                }

                return __device__list;
            }
        }
        public bool showDeviceSelect;

        public string codeErrorMsg = string.Empty;
        public PersonalInfoStatus personalInfo;
        public MapInfoStatus mapInfo;
        public SelectRoadStatus selectRoadInfo;
        public TaskStatus taskInfo;
        public CircleStatus circleInfo;
        public ActivityStatus activityInfo;

        public bool hasLoadedTeamInfo;
        public bool fetchingTeamInfoError;

        public bool hasLoadedConfig;
        public bool fetchingConfigError;
        public bool isTeamTrainingModeOn;

        public bool showActivityAlert;
        public bool[] showActivitys = new bool[3];
        public List<int> activityStatusList;
        public int statusCount = 10;
        public bool hasAllInfoInit
        {
            get
            {
                return hasLoadedConfig  && hasLoadedTeamInfo && mapInfo.has_inited;
            }
        }
        public bool isSendBtnClick;
        public List<CustomServiceInfo> customMessageList = new List<CustomServiceInfo>();
        public int messageCount = 0;

        public string displayPage = "Home";
        public HomePageStatus(GameStatusBase p) : base(p)
        {
            personalInfo = new PersonalInfoStatus(p);
            mapInfo = new MapInfoStatus(p);
            selectRoadInfo = new SelectRoadStatus(p);
            taskInfo = new TaskStatus(p);
            circleInfo = new CircleStatus(p);
            activityInfo = new ActivityStatus(p);
            activityStatusList = new List<int>(statusCount);
            for(int i = 0; i < statusCount; ++i)
            {
                activityStatusList.Add(0);
            }
        }
    }

    public class SelectRoadStatus : GameStatusBase
    {
        public string select_road_id = string.Empty;
        public SelectRoadStatus(GameStatusBase p) : base(p)
        {
        }
    }

    public class MapInfoStatus : GameStatusBase
    {
        public int selected_idx = 0;
        public bool has_inited = false;

        public MapInfoStatus(GameStatusBase p) : base(p)
        {
        }
    }
    public class CircleStatus : GameStatusBase
    {
        public bool showRoomList;
        public bool showCreateDialog;
        public bool showPasswordDialog;
        public bool showRoomDetail;
        public bool showRankMatchPanel;
        public bool showMatchTimePanel;
        public CircleRoomItem selItem;
        public CircleRoomType roomType;


        public CircleStatus(GameStatusBase p) : base(p) { }
    }
    public class ActivityStatus : GameStatusBase
    {
        public bool showRewardList;
        public bool showRewardRecord;
        public bool showActivityRules;
        public int alertType;
        public int selectDateIdx = -1;

        public ActivityStatus(GameStatusBase p) : base(p) { }

        public bool showAlert
        {
            get
            {
                return showRewardList || showRewardRecord || showActivityRules;
            }
        }
    }
    public class TaskStatus : GameStatusBase
    {
        public uint selected_tid = 0;
        public string selected_Type;
        public TaskStatus(GameStatusBase p) : base(p) { }
    }
    public class PersonalInfoStatus : GameStatusBase
    {
        public string displayPage = "info";
        public bool showNameAlert;
        public bool titleStatusChange;
        public IconItem selectedIcon = null;
        public List<string> userTrends = new List<string>();
        public string selected_tid = string.Empty;

        public PersonalInfoStatus(GameStatusBase p) : base(p)
        {
        }
    }

    public class HomePageReducer : RootReducer
    {
        HomePageStatus status;

        public bool isReceiveMessage = false;
        public HomePageReducer()
        {
            statusManager = GameStatusManager.Inst();
            status = statusManager.status.homePageStatus;
        }

        public HomePageStatus GetCurrentStatus()
        {
            return status;
        }

        public void HideCodeAlert()
        {
            status.showCodeAlert = false;
            status.IncreaseVersion();
        }
        public void ShowCodeMsg(string msg, bool refresh = true)
        {
            status.codeErrorMsg = msg;
            if (refresh)
                status.IncreaseVersion();
        }
        public void ShowCodeAlert()
        {
            status.showCodeAlert = true;
            status.IncreaseVersion();
        }

        public void SetLoadedTeamInfoStatus(bool s, bool hasError = false)
        {
            status.hasLoadedTeamInfo = s;
            status.fetchingTeamInfoError = hasError;
            status.IncreaseVersion();
        }

        public void Refresh()
        {
            status.IncreaseVersion();
        }


        public void ChangeActivityStatus(bool s, int index)
        {
            if (index >= status.statusCount)
                return;
            if(index <= -1)
            {
                for(int i = 0; i < status.activityStatusList.Count; ++i)
                {
                    status.activityStatusList[i] = s? 1: 0;
                }
                status.showActivityAlert = s;
            }
            else
            {
                status.activityStatusList[index] = s ? 1 : 0;
                if (!s && !status.activityStatusList.Contains(1))
                    status.showActivityAlert = false;
                else
                    status.showActivityAlert = true;
            }

            status.IncreaseVersion();
        }

        public void AddAward(int exp, int gold)
        {
            GameController.manager.memberShipInfo.experience += exp;
            GameController.manager.userInfo.gold += gold;
            status.IncreaseVersion();
        }

        public void SetLoadedConfigStatus(bool s, bool hasError = false)
        {
            status.hasLoadedConfig = s;
            status.fetchingConfigError = hasError;
            status.IncreaseVersion();
        }

        public void SetNickName(string nickname)
        {
            status.nickname = nickname;
            status.IncreaseVersion();
        }

        public void SetTitle(string t)
        {
            status.titleInUse = t;
            status.IncreaseVersion();
        }

        public void ShowHomePage()
        {
            status.displayPage = "Home";
            status.IncreaseVersion();
        }

        public void ShowPersonalPage()
        {
            status.displayPage = "PersonalInfo";
            status.IncreaseVersion();
        }

        public void ShowTeamPage()
        {
            status.displayPage = "Team";
            status.IncreaseVersion();
        }

        public void ShowTrainingPage()
        {
            status.displayPage = "Training";
            status.IncreaseVersion();
        }

        public void ShowCircleMatch()
        {
            status.displayPage = "CircleMatch";
            status.IncreaseVersion();
        }

        public void ShowMatchPage()
        {
            status.displayPage = "Match";
            status.IncreaseVersion();
        }

        public void ShowFreeRidingPage()
        {
            status.displayPage = "FreeRiding";
            status.IncreaseVersion();
        }

        public void ShowSelectRoad(bool enterJH = false)
        {
            status.displayPage = "SelectRoad";
            status.IncreaseVersion();
        }

        public void ShowSelectRoadDetail()
        {
            status.displayPage = "SelectRoadDetail";
            status.IncreaseVersion();
        }

        public void ShowSelectRoadSpecial()
        {
            status.displayPage = "SelectRoadSpecial";
            status.IncreaseVersion();

            JHRiverManage mgr = JHRiverManage.Instance;
        }

        public void ShowSelectDevice()
        {
            status.showDeviceSelect = true;
            status.IncreaseVersion();
        }
        public void HideSelectDevice()
        {
            status.showDeviceSelect = false;
            status.IncreaseVersion();
        }

        public void ShowEquipment()
        {
            status.displayPage = "Equipment";
            status.IncreaseVersion();
        }

        public void ShowSetting()
        {
            status.displayPage = "Setting";
            status.IncreaseVersion();
        }

        public void ShowTask()
        {
            status.task = 0;
            status.displayPage = "Task";
            status.IncreaseVersion();
        }

        public void ShowVip()
        {
            status.displayPage = "Vip";
            status.IncreaseVersion();
        }

        public void ShowCustomServicePage()
        {
            status.displayPage = "CustomServicePage";
            status.IncreaseVersion();
        }

        public void ParseHomeConfigData(LitJson.JsonData data)
        {
            try
            {
                Debug.Log(LitJson.JsonMapper.ToJson(data));
                LitJson.JsonData typhons = data["typhon"];
                GameStatusManager.Inst().GetReducer<CommonMsgReducer>().Clear();
                for (int i = 0; i < typhons.Count; ++i)
                {
                    string name = (string)typhons[i]["name"];
                    string content = (string)typhons[i]["content"];
                    long timestamp = (long)typhons[i]["timestamp"];
                    GameStatusManager.Inst().GetReducer<CommonMsgReducer>().AddedOneTyphons(name, timestamp, content);
                }
                status.gameModeHints[0] = (string)data["track"];
                status.gameModeHints[1] = (string)data["line"];
                status.gameModeHints[2] = (string)data["workout"];
                status.gameModeHints[3] = (string)data["riding"];
                status.task = (int)data["task"];
                try {
                    status.wid = (long)data["wid"];
                }
                catch
                {
                    status.wid = 0;
                }
                try
                {
                    status.showActivitys[0] = (bool)data["Y2018April"];
                }
                catch
                {
                    status.showActivitys[0] = false;
                }
                try
                {
                    status.showActivitys[1] = (bool)data["NewUserThirtyDay"];
                }
                catch
                {
                    status.showActivitys[1] = false;
                }
                try
                {
                    status.showActivitys[2] = (bool)data["JHRiver"];
                }
                catch
                {
                    status.showActivitys[2] = false;
                }
                try
                {
                    GameController.manager.limitDevice = (bool)data["JHRiverLimit"];
                }
                catch
                {
                    GameController.manager.limitDevice = true;
                }
                try
                {
                    status.messageCount = (int)data["CustomerServiceMessage"];
                }
                catch
                {
                    status.messageCount = 0;
                }
                status.IncreaseVersion();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void SetTeamTrainingModeStatus(bool s)
        {
            status.isTeamTrainingModeOn = s;
            status.IncreaseVersion();
        }

        /// <summary>
        /// 消息接收处理
        /// </summary>
        public void ParseMessageList(LitJson.JsonData data)
        {
            for(int i = 0; i < data.Count; i++)
            {
                CustomServiceInfo info = new CustomServiceInfo();
                info.content = (string)data[i]["content"];
                info.uid = (uint)(long)data[i]["uid"];
                try
                {
                    info.replyer = (int)data[i]["replyer"];
                }
                catch(Exception)
                {
                    info.replyer = 0;
                }
                if (info.replyer == 0)
                {
                    info.nickname = GameController.manager.userInfo.nickname;
                }
                 
                else
                info.nickname =I18N.manager.GetText("SystemReply");
                info.time = (long)data[i]["timestamp"];
                status.customMessageList.Insert(0, info);
                Debug.Log(status.customMessageList.Count);
            }
        }

        /// <summary>
        /// 管理员回复
        /// </summary>
        public void CustomSystem_MesList(LitJson.JsonData data)
        {
            CustomServiceInfo info = new CustomServiceInfo();
            info.content = (string)data["content"];
            info.replyer = (int)data["replyer"];
            info.nickname = I18N.manager.GetText("SystemReply");
            info.time = (long)data["timestamp"];
            status.customMessageList.Add(info);
            Debug.Log(data);
        }
    }

    public class PersonalInfoReducer : RootReducer
    {
        PersonalInfoStatus status;

        public PersonalInfoReducer()
        {
            statusManager = GameStatusManager.Inst();
            status = statusManager.status.homePageStatus.personalInfo;
        }

        public PersonalInfoStatus GetCurrentStatus()
        {
            return status;
        }

        public void ShowInfoPage()
        {
            status.displayPage = "Info";
            status.IncreaseVersion();
        }

        public void ShowTitlePage()
        {
            status.displayPage = "Title";
            status.IncreaseVersion();
        }
        public void Refresh()
        {
            status.IncreaseVersion();
        }

        public void ShowAvatarPage()
        {
            status.displayPage = "Avatar";
            status.IncreaseVersion();
        }

        public void ShowNameAlert()
        {
            status.showNameAlert = true;
            status.IncreaseVersion();
        }

        public void HideNameAlert()
        {
            status.showNameAlert = false;
            status.IncreaseVersion();
        }

        public void SelectOneTitle(string t)
        {
            status.selected_tid = t;
            status.IncreaseVersion();
        }
    }
}
public class CircleReducer : ReduxStyleStatus.RootReducer
{
    ReduxStyleStatus.CircleStatus status;

    public CircleReducer()
    {
        statusManager = ReduxStyleStatus.GameStatusManager.Inst();
        status = statusManager.status.homePageStatus.circleInfo;
    }

    public ReduxStyleStatus.CircleStatus GetCurrentStatus()
    {
        return status;
    }

    public void ChangeRoomList(bool s)
    {
        status.showRoomList = s;
        status.IncreaseVersion();
    }
    public void ChangeCreateDialog(bool s)
    {
        status.showCreateDialog = s;
        status.IncreaseVersion();
    }
    public void ChangePasswordDialog(bool s)
    {
        status.showPasswordDialog = s;
        status.IncreaseVersion();
    }
    public void ChangeRoomDetail(bool s)
    {
        status.showRoomDetail = s;
        status.IncreaseVersion();
    }

    public void Refresh()
    {
        status.IncreaseVersion();
    }

    public void EmptyCurrentRoom()
    {
        status.selItem = null;    
    }

    public void ShowMatchPanel()
    {
        status.roomType = CircleRoomType.Match;
        status.showRankMatchPanel = true;
        status.IncreaseVersion();
    }
    public void ShowRankPanel()
    {
        status.roomType = CircleRoomType.Rank;
        status.showRankMatchPanel = true;
        status.IncreaseVersion();
    }

    public void HideRankMatchPanel()
    {
        status.showRankMatchPanel = false;
        status.IncreaseVersion();
    }
    public void ChangeMatchTimePanel(bool s)
    {
        status.showMatchTimePanel = s;
        status.IncreaseVersion();
    }
}
public class TaskReducer : ReduxStyleStatus.RootReducer
{
    ReduxStyleStatus.TaskStatus status;
    public TaskReducer()
    {
        statusManager = ReduxStyleStatus.GameStatusManager.Inst();
        status = statusManager.status.homePageStatus.taskInfo;
    }

    public ReduxStyleStatus.TaskStatus GetCurrentStatus()
    {
        return status;
    }

    public void SelectTask(uint tid)
    {
        status.selected_tid = tid;
        status.IncreaseVersion();
    }
    public void SelectType(string type)
    {
        status.selected_Type = type;
        status.IncreaseVersion();
    }
}

public class ActivityReducer : ReduxStyleStatus.RootReducer
{
    ReduxStyleStatus.ActivityStatus status;
    public ActivityReducer()
    {
        statusManager = ReduxStyleStatus.GameStatusManager.Inst();
        status = statusManager.status.homePageStatus.activityInfo;
    }

    public ReduxStyleStatus.ActivityStatus GetCurrentStatus()
    {
        return status;
    }

    public void HideAlert()
    {
        status.showActivityRules = false;
        status.showRewardList = false;
        status.showRewardRecord = false;
        status.IncreaseVersion();
    }

    public void ShowAlert(int alertType)
    {
        status.alertType = alertType;
        switch(alertType)
        {
            case 0:
                status.showRewardList = true;
                break;
            case 1:
                status.showRewardRecord = true;
                break;
            case 2:
                status.showActivityRules = true;
                break;
            case 3:
                status.showRewardRecord = true;
                break;
        }
        status.IncreaseVersion();
    }

    public void Refresh()
    {
        status.IncreaseVersion();
    }

    public void SelectDate(int idx)
    {
        status.selectDateIdx = idx;
        status.IncreaseVersion();
    }
}



public class RidingPageReducer : ReduxStyleStatus.RootReducer
{
    ReduxStyleStatus.MapInfoStatus status;

    public RidingPageReducer()
    {
        statusManager = ReduxStyleStatus.GameStatusManager.Inst();
        status = statusManager.status.homePageStatus.mapInfo;
    }

    public ReduxStyleStatus.MapInfoStatus GetCurrentStatus()
    {
        return status;
    }

    public void SelectMap(int i)
    {
        status.selected_idx = i;
        status.IncreaseVersion();
    }

    public void DataOk()
    {
        status.has_inited = true;
        status.IncreaseVersion();
    }
}

public class SelectRoadReducer : ReduxStyleStatus.RootReducer
{
    ReduxStyleStatus.SelectRoadStatus status;

    public SelectRoadReducer()
    {
        statusManager = ReduxStyleStatus.GameStatusManager.Inst();
        status = statusManager.status.homePageStatus.selectRoadInfo;

    }

    public ReduxStyleStatus.SelectRoadStatus GetCurrentStatus()
    {
        return status;
    }

    public void SetSelectRoad(string _id)
    {
        status.select_road_id = _id;
        status.IncreaseVersion();
    }

    
}
