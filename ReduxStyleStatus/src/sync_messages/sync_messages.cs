/*
 * Turns LitJson JsonData from the server into plain message objects and declares the message
 * classes exchanged with it. ParseLoginMessageRes calls ParseUserInfo, which hands the "equipment"
 * object to ParseUserEquipmentStuff and then to ParseOneEquipmentType, so one login reply fills a
 * whole nested UserInfo. ParseUserParticipant reuses ParseUserInfo for a participant's "userinfo".
 * Fields read outside a try block are required: a missing key or a value of the wrong JSON type
 * throws out to the caller. Fields inside try blocks are optional and fall back to defaults, so
 * parsing continues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace sync_messages
{
    /// <summary>
    /// Stateless static parsers; each call builds fresh objects and keeps nothing between calls.
    /// </summary>
    public class ParseHelper
    {
        /// <summary>
        /// Every key of the object becomes an equipment entry, except "dress", which becomes the
        /// separate dress record; with no "dress" key, dress comes back null.
        /// </summary>
        private static void ParseOneEquipmentType(
            JsonData data,
            Dictionary<string, UserEquipmentInfo> dict,
            out UserDressInfo dress
        ) {
            // An out parameter must be assigned on every path, including an object with no keys.
            dress = null;
            foreach (string key in data.Keys)
            {
                if (key == "dress")
                {
                    dress = new UserDressInfo();
                    dress.rid = (string)data[key]["rid"];
                    dress.eid = (string)data[key]["eid"];
                    dress.visible = (bool)data[key]["visible"];
                }
                else
                {
                    // Required here: an entry without a string "rid" or "eid" throws out of the
                    // whole parse.
                    UserEquipmentInfo info = new UserEquipmentInfo();
                    info.rid = (string)data[key]["rid"];
                    info.eid = (string)data[key]["eid"];
                    // One try covers all three attributes in order, so a missing "posture" leaves
                    // posture and aerodynamic at 0 while weight keeps its parsed value.
                    try
                    {
                        info.weight = (float)data[key]["attribute"]["weight"];
                        info.posture = (float)data[key]["attribute"]["posture"];
                        info.aerodynamic = (float)data[key]["attribute"]["aerodynamic"];
                    }
                    catch (Exception)
                    {

                    }
                    // "addition" is tried on its own, so its absence does not undo the attributes
                    // above.
                    try
                    {
                        info.addition = (float)data[key]["addition"];
                    }
                    catch (Exception)
                    {

                    }
                    // Assigning by key rather than calling Add means a key that is already in the
                    // dictionary is overwritten instead of throwing.
                    dict[key] = info;
                }
            }
        }

        /// <summary>
        /// Starts from an empty dictionary and a null dress, so nothing from an earlier parse
        /// survives; only the "normal" section of the equipment object is read.
        /// </summary>
        private static void ParseUserEquipmentStuff(UserInfo info, JsonData data)
        {
            info.equipmentDict = new Dictionary<string, UserEquipmentInfo>();
            info.dressInfo = null;
            ParseOneEquipmentType(data["normal"], info.equipmentDict, out info.dressInfo);
        }

        /// <summary>
        /// Required keys are height, weight, sex, age, nickname, id, login_at, BWD, avatar,
        /// equipment and point; every other field falls back to a default.
        /// </summary>
        public static UserInfo ParseUserInfo(JsonData data)
        {
            UserInfo userInfo = new UserInfo();
            userInfo.height = (int)data["height"];
            userInfo.weight = (float)data["weight"];
            // The steps run in order and stop at the first failure: if "MHR" is missing,
            // heartRateType and mhrMode are already set while MHR and LTHR stay 0. The enum cast
            // accepts any int, even one with no named HeartRateType member.
            try
            {
                userInfo.heartRateType = (HeartRateType)((int)data["mhr_mode"]);
                userInfo.mhrMode = (uint)(int)data["mhr_mode"];
                userInfo.MHR = (uint)(long)data["MHR"];
                userInfo.LTHR = (uint)(long)data["LTHR"];
            }
            catch (Exception)
            {

            }
            userInfo.sex = (int)data["sex"];
            // The Birthday object always exists after this method, even when the date below fails
            // to parse, so its fields are then 0.
            userInfo.birthday = new Birthday();
            try
            {
                // For "1990-5-3" the split gives ["1990","5","3"], so year is 1990, month 5 and
                // day 3. For "1990-05", year and month are set, items[2] is out of range, and day
                // stays 0.
                string[] items = ((string)(data["birthday"])).Split('-');
                userInfo.birthday.year = int.Parse(items[0]);
                userInfo.birthday.month = int.Parse(items[1]);
                userInfo.birthday.day = int.Parse(items[2]);
            }
            catch (Exception e)
            {

            }
            userInfo.age = (int)data["age"];
            userInfo.nickname = (string)data["nickname"];
            userInfo.id = (uint)(long)data["id"];
            try
            {
                // FTP is stored as a float but read as an int, so the JSON value must be an
                // integer; when it cannot be read, FTP becomes 160.
                userInfo.FTP = (int)data["FTP"];
            }
            catch (Exception e)
            {
                userInfo.FTP = 160;
            }
            try
            {
                userInfo.spinAbility = (int)data["spin_ability"];
            }
            catch (Exception e)
            {
                userInfo.spinAbility = 0;
            }
            userInfo.loginTime = (long)data["login_at"];
            try
            {
                userInfo.ability = (string)data["ability"];
            }
            catch (Exception e)
            {
                userInfo.ability = "";
            }
            try
            {
                userInfo.gold = (int)data["gold"];
            }
            catch (Exception e)
            {
                userInfo.gold = 0;
            }
            userInfo.BWD = (uint)(long)data["BWD"];
            try
            {
                userInfo.experience = (int)data["experience"];
            }
            catch (Exception e)
            {
                userInfo.experience = 0;
            }
            userInfo.avatar = (string)data["avatar"];
            // Equipment is parsed after the scalar fields, so a malformed equipment object throws
            // only after those fields are filled.
            ParseUserEquipmentStuff(userInfo, data["equipment"]);
            userInfo.point = (int)data["point"];
            return userInfo;
        }

        /// <summary>
        /// No defaults here: a missing "isEntry", "id" or "userinfo", or any failure inside
        /// ParseUserInfo, propagates to the caller.
        /// </summary>
        public static UserParticipant ParseUserParticipant(JsonData data)
        {
            UserParticipant participant = new UserParticipant();
            participant.isEntry = (bool)data["isEntry"];
            participant.id = (uint)(long)data["id"];
            participant.userinfo = ParseUserInfo(data["userinfo"]);
            return participant;
        }

        /// <summary>
        /// Only "message" and "statusCode" are required; a reply carrying just these two still
        /// parses.
        /// </summary>
        public static LoginMessageRes ParseLoginMessageRes(JsonData data)
        {
            LoginMessageRes login = new LoginMessageRes();
            login.message = (string)data["message"];
            login.statusCode = (int)data["statusCode"];
            try
            {
                login.needRename = (bool)data["needRename"];
            }
            catch (Exception)
            {
                login.needRename = false;
            }
            // One try covers all five fields, so a single failure, such as a missing "token" or an
            // error anywhere inside ParseUserInfo, resets all of them, including values already
            // parsed.
            try
            {
                login.lastDistance = (float)data["lastDistance"];
                login.lastLoginTime = (long)data["lastLoginTime"];
                login.token = (string)data["token"];
                login.guideState = (int)data["guideState"];
                login.userinfo = ParseUserInfo(data["userinfo"]);
            }
            catch (Exception e)
            {
                login.lastDistance = 0f;
                login.guideState = 0;
                // This fallback UserInfo has a null birthday and a null equipmentDict, because
                // only the parser fills them.
                login.userinfo = new UserInfo();
                login.lastLoginTime = 0;
                login.token = "";
            }
            return login;
        }
    }


    [Serializable]
    public class ReConnectMsg
    {
        public string token;
    }

    [Serializable]
    public class TurnAroundMsg
    {
        public uint id;
        public long timestamp;
        public float targetDistance;
    }

    [Serializable]
    public class LoginMessage
    {
        public string email;
        public string password;
        public string lang;
        /// <summary>
        /// Both initializers run per instance, so every new LoginMessage carries the current
        /// platform id and application version.
        /// </summary>
        public int platform = Utils.Util.GetPlatformID();
        public string version = Application.version;
    }

    public class LoginMessageRes
    {
        public int statusCode;
        public string message;
        public float lastDistance;
        public bool needRename;
        public UserInfo userinfo;
        public long lastLoginTime;
        public string token;
        public int guideState;
    }

    public class Birthday
    {
        public int year;
        public int month;
        public int day;
    }

    [Serializable]
    public class UserInfo
    {
        public uint id;
        public int sex;
        public int age;
        public string avatar = "";
        public string nickname;
        public float weight;
        public int height;
        public int gold;
        public string ability;
        public uint device;
        public float FTP;
        public Birthday birthday;
        public int experience;
        public uint BWD;
        public int point;
        public int spinAbility;
        public HeartRateType heartRateType;
        public Dictionary<string, UserEquipmentInfo> equipmentDict;
        public UserDressInfo dressInfo;
        public uint MHR;
        public uint LTHR;
        public uint mhrMode;
        public long loginTime;
        /// <summary>
        /// Each UserInfo gets its own achievement object, so achievement data is never shared
        /// between users.
        /// </summary>
        public UserAchievementInfo achievementInfo = new UserAchievementInfo();
        public bool isFirstLogin;
    }

    [Serializable]
    public class UserEquipmentInfo
    {
        public string rid;
        public string eid;
        public float weight;
        public float posture;
        public float aerodynamic;
        public float addition;
    }

    public class UserDressInfo
    {
        public string rid;
        public string eid;
        public bool visible;
    }

    [Serializable]
    public class UserEquipmentChange
    {
        public uint id;
        public string equipment;
        public string type;
    }

    public class UserAchievementChange
    {
        public uint id;
        public string rid;
        public string name;
    }


    [Serializable]
    public class UserAttrChange
    {
        public string birth;
        public float weight;
        public int height;
        public int FTP;
        public int age;
        public uint MHR;
        public uint LTHR;
        public uint mhrMode;
        // the rider (the ride's bike id, else the user id) and the wheel size, as the settings menu fills them
        public uint id;
        public uint BWD;
        /// <summary>
        /// Copies only the editable body and heart-rate fields and leaves id and BWD at 0. The
        /// source's birthday must be non-null, which a UserInfo from ParseUserInfo always
        /// satisfies.
        /// </summary>
        public static UserAttrChange AttrChangeFromPlayer(UserInfo userInfo)
        {
            UserAttrChange uac = new UserAttrChange();
            uac.weight = userInfo.weight;
            uac.height = userInfo.height;
            // Casting to int drops the fraction, so an FTP of 212.7 is sent as 212.
            uac.FTP = (int)userInfo.FTP;
            // Numbers are written without zero padding, so year 1990, month 5, day 3 becomes
            // "1990-5-3", the same dash-separated form that ParseUserInfo splits back apart.
            uac.birth = userInfo.birthday.year.ToString()
                + '-' + userInfo.birthday.month.ToString()
                + '-' + userInfo.birthday.day.ToString();
            uac.age = userInfo.age;
            uac.LTHR = userInfo.LTHR;
            uac.mhrMode = userInfo.mhrMode;
            uac.MHR = userInfo.MHR;
            return uac;
        }
    }



    [Serializable]
    public class SyncTimeMsg
    {
        public long serverTime;
        public bool needCalibratTime;
        public float delay;
        public int serverTimeDelay;
        public long localTime;

        public long __localTime;
        public float __delay;
        public long __serverTime;
        public bool duringCab;
    }


    public class UserParticipant
    {
        public bool isEntry;
        public uint id;
        public UserInfo userinfo;
    }
    [Serializable]
    public class SwitchView
    {
        public uint id;
    }

    [Serializable]
    public class EndRiding
    {
        public bool saveStatistics;
    }

    public class StageEvent
    {
        public string type;
        public bool direction;
        public string action;
        public uint id;
        public double distance;
        public uint NP;
        public double WKG;
        public uint heartrate;
        public uint device;
        public uint limit;
    }

    public class MatchResultInfo
    {
        public uint id { get; set; }
        public string username { get; set; }
        public int rank { get; set; }
        public double score { get; set; }
        public double NP { get; set; }
        public double WKG { get; set; }
        public uint device { get; set; }
        public uint limit { get; set; }
        public double heartrate { get; set; }
    }

    public class CreateRoomMsg
    {
        public bool match;
        public bool isPub;
        public string password;
        public string name;
        public int map;
        public int userLimit;
        public string notice;
        public long rstart;
        public int distance;
    }

    public class Announcement
    {
        public int aid;
        public string title;
        public string[] tags;
        public string content;
        public string type;
        public string image_url;
        public int image_height;
        public int image_width;
        public string pic_link;
        public string publisher;
        public string publish_at;
        /// <summary>
        /// Both flags start false on every new announcement; nothing in the parsing code sets them.
        /// </summary>
        public bool hasShown = false;
        public bool consumed = false;
    }

    public class RollingMsg
    {
        public int rid;
        public string title;
        public string content;
        public int interval;
        public int endtime;
        public long lastRolltime;
    }

    public class PopupMsg
    {
        public int aid;
        public string style;
        public string title;
        public string content;
        /// <summary>
        /// Keeps the raw JsonData, so whoever reads it must interpret extra's contents themselves.
        /// </summary>
        public JsonData extra;
    }
}
