/*
 * Gathers colour palettes, rider-profile limits and defaults, and many small services for the
 * cycling game: unit and level text through I18N, weight-change floors, power and heart-rate
 * colour bands, minimap route painting, elevation charts, time and string formatting, downloads
 * with caches, and leaving a game. Many methods read shared singletons such as
 * GameController.manager, BLEBridge.manager, BikeManager.manager, NetworkController.manager and
 * I18N.manager instead of taking parameters, so those must exist before the calls. Hex colour text
 * goes through ColorFromString, which memoises parsed colours in two static dictionaries; even the
 * static colour fields at the top fill them during type initialisation. Coroutine helpers return
 * IEnumerator and must be driven with StartCoroutine, some of them on GameController.manager, and
 * they report results through the callback delegates declared here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.U2D;
using UnityEngine.UI;
using System.Linq;
using System.IO;

using Utils;
using Utils.Cache;

using UnityEngine.Networking;
using sync_messages;
using DG.Tweening;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using ReduxStyleStatus;

namespace Utils
{
    public static class Util
    {
        /// <summary>
        /// Static colours parsed from #RRGGBBAA text during type initialisation. colorCache has no
        /// initialiser, so it is still null when these run, and the lazy creation of the cache
        /// inside ColorFromString is what lets these initialisers call it this early.
        /// </summary>
        public static Color smoothColor = ColorFromString("#08BE7AFF");
        public static Color normalColor = ColorFromString("#FFAE34FF");
        public static Color busyColor = ColorFromString("#FF3230FF");
        public static Color disableColor = ColorFromString("#A3A3A3FF");
        public static Color sprintColor = ColorFromString("#A9DB40FF");
        public static Color climbColor = ColorFromString("#FF3939FF");
        public static Color actYellowColor = ColorFromString("#FFD843FF");
        public static Color inactGrayColor = ColorFromString("#C8C8C8FF");
        // backgrounds of the stage start and result panels (RoadStage), by stage type
        public static Color sprintResultColor = ColorFromString("#A9DB40FF");
        /// <summary>
        /// Uses the same text as climbColor, so it resolves to an equal Color, and the second parse
        /// is served from colorCache.
        /// </summary>
        public static Color climbResultColor = ColorFromString("#FF3939FF");
        public static Color singleLapResultColor = ColorFromString("#3EBFFFFF");

        public static List<uint> DelayList = new List<uint>();

        public static float maxWeight = 200.9f;//法拉利自行车的重量上限
        public static float minWeight = 30.0f;
        public static float defaultManWeight = 75.0f;//默认体重

        public static int maxHeight = 230;
        public static int minHeight = 50;
        public static int defaultManHeight = 175;//默认身高

        // the narrowest screen the settings menu offers (GameController lists sizes from 800x600)
        public static int minWidth = 800;

        public static int maxFTP = 800;
        public static int minFTP = 30;
        public static int defaultFTP = 160;//默认ftp

        public static int minYear = 1950;
        public static int maxLTHR = 200;
        public static int maxMHR = 220;
        public static int minHeartRate = 65;//默认合理心率范围最小值

        /// <summary>
        /// Callback shape for RenderItemList: the component P of the shown child, the data item T,
        /// and that item's index in the data list.
        /// </summary>
        public delegate void __RenderItemListCallback<P, T>(P item, T data, int index);
        /// <summary>
        /// ByteParamFunction receives downloaded bytes, or null from DownloadImageAsBytes on
        /// failure; NoneParamFunction serves as the plain completion or failure callback in the
        /// helpers below.
        /// </summary>
        public delegate void ByteParamFunction(byte[] bytes);
        public delegate void IntParamFunction(int param);
        public delegate void NoneParamFunction();
        public delegate bool PredicateFunction<T>(T t);

        public static int defaultYear = 1990;//默认年份
        public static int defaultMonth = 6;//默认月份
        public static int defaultDay = 1;//默认天数

        public static int minNameLength = 2;//名字长度下限
        public static int maxNameLength = 14;//名字长度上线

        public static int maxSpinAbility = 180;
        public static int minSpinAbility = 30;

        public static string mirrorFitName = "FitFile.fit";
        public static string heartBuyUrl = "http://www.vendor.example/jump.php?pl=youzan&to=heart";

        /// <summary>
        /// Cache for ColorFromString(string): exact hex text to Color, created on first call;
        /// nothing in this class clears it.
        /// </summary>
        public static Dictionary<string, Color> colorCache;
        /// <summary>
        /// Cache for ColorFromString(string, float): keyed first by the alpha truncated to tenths,
        /// (int)(a * 10), then by the hex text.
        /// </summary>
        public static Dictionary<int, Dictionary<string, Color>> colorCacheWithAlphg;

        /// <summary>
        /// Scene build indices. GetCurrentSceneMapType compares the active scene's buildIndex
        /// against them and GetTargetSence returns them from sceneDict; indices 4, 5 and 6 are all
        /// treated as the default map.
        /// </summary>
        public const int DEFAULTMAP_IDX = 4;
        public const int DEFAULTMAP_LOW_IDX = 5;
        public const int DEFAULTMAP_QCTL_IDX = 6;
        public const int SHANGHAI_IDX = 7;
        public const int JIANDE_IDX = 8;

        public enum GamePosType
        {
            Login,
            Index,
            Game
        }

        public static int GetPlatformID()
        {
             return 13; ////独立APP
        }

        /// <summary>
        /// Age-dependent minimum weight. Under 19 the floor is the miniWeight passed in (43 or 35
        /// from CheckWeightAvailable, chosen by sex); from 19 on it is 18 * (height / 100)², the
        /// weight at which weight divided by the square of height in metres equals 18. Only when
        /// changeWeight is below the floor does it clear percentage and report the floor; otherwise
        /// recordWeight stays -1. Example: height 175 gives 18 * 1.75² = 55.125, so a requested 50
        /// yields percentage false and recordWeight 55.125.
        /// </summary>
        private static void CheckAgeBySex(int age, float miniWeight, float changeWeight, float height,
            out bool percentage, out float recordWeight)
        {
            percentage = true;
            recordWeight = -1;
            if (age < 19)
            {
                if (changeWeight < miniWeight)
                {
                    percentage = false;
                    recordWeight = miniWeight;
                }
            }
            else
            {
                if (changeWeight < 18 * Mathf.Pow((height / 100), 2))
                {
                    percentage = false;
                    recordWeight = 18 * Mathf.Pow((height / 100), 2);
                }
            }
        }

        public static float[] power_limit_stand = { 15.7f, 12.6f, 10.3f, 8.4f, 6.9f, 5.4f, 4.3f, 3.8f, 3.5f, 3.2f }; //單位為 W/kg
        public static List<MobileAddress> mobileAddressList = new List<MobileAddress>();
        public static float[] winds_para = { 0.0011f, -0.0236f, 0.1717f, 0.5657f, 0.0026f, -0.0447f, 0.267f, 0.4327f, 0.0038f, -0.0634f, 0.357f, 0.2954f, 1f, 1.5f, 7f };//風的模擬參數

        /// <summary>
        /// String extension resolving a unit label. The lookup ignores case because the key is
        /// lower-cased before matching unitPairs; with isEngLish the caller's original text comes
        /// back unchanged, otherwise the mapped I18N key is translated. An unknown unit is logged
        /// and the key itself is returned.
        /// </summary>
        public static string GetUnit(this string key, bool isEngLish = false)
        {
            string x = key;
            if (unitPairs.ContainsKey(key.ToLower()))
            {
                x = isEngLish ? key : I18N.manager.GetText(unitPairs[key.ToLower()]);
            }
            else { Debug.LogError("key not found" + key.ToLower()); }
            return x;
        }

        /// <summary>
        /// Colour bands as #RRGGBBAA text: 7 for bicycle power, 9 for spinning power, 6 for heart
        /// rate. GetFTPColorIdx and GetColors follow the order of these arrays, so adding or
        /// removing an entry means changing the threshold chains as well.
        /// </summary>
        private static readonly string[] ftpBikeColorStr = { "#999999FF", "#3EBFFFFF", "#86E638FF", "#FFCD00FF", "#FF8A1AFF", "#F84E3DFF", "#BA2FCAFF" };
        private static readonly string[] ftpSpinColorStr = { "#999999FF", "#3EBFFFFF", "#3E78FFFF", "#86E638FF", "#2FC22AFF", "#FFCD00FF", "#FF8A1AFF", "#F84E3DFF", "#BA2FCAFF" };
        private static readonly string[] hearColorStr = { "#CCCCCCFF", "#999999FF", "#3EBFFFFF", "#86E638FF", "#FFCD00FF", "#F84E3DFF" };

        /// <summary>
        /// Keys must be lower-case, since GetUnit lower-cases its input before the lookup; each
        /// value is an I18N text key.
        /// </summary>
        private static readonly Dictionary<string, string> unitPairs = new Dictionary<string, string>{
                {"bpm", "BLS_354"},{"rpm", "BLS_355"},{"min", "BLS_356"},{"s", "BLS_378"},{"h", "Hour"},
                {"w", "BLS_358"}, {"w/kg", "BLS_359"}, {"km", "BLS_360"}, {"m", "BLS_932"}, {"cm", "BLS_362"}, {"kg", "BLS_363"},
                {"km/h", "BLS_364"}, {"kcal", "BLS_365"},{"time","Duration"}
            };

        /// <summary>
        /// Packs equipment parameters into a new UserEquipmentInfo; addition is 0 when omitted.
        /// </summary>
        public static UserEquipmentInfo GetEquipInfo(string rid, string eid, float weight, float posture, float aerodynamic, float addition = 0)
        {
            return new UserEquipmentInfo
            {
                rid = rid,
                eid = eid,
                weight = weight,
                posture = posture,
                aerodynamic = aerodynamic,
                addition = addition
            };
        }


        /// <summary>
        /// Builds the avatar resource name: a non-positive id gives an empty string, otherwise
        /// "P500" followed by the id padded to at least two digits, so 7 gives "P50007" and 123
        /// gives "P500123".
        /// </summary>
        public static string GetAvatarString(int aid)
        {
            if (aid <= 0)
            {
                return "";
            }
            return "P500" + aid.ToString("00");
        }
        /// <summary>
        /// Parses everything after the first two characters of name as an integer. A blank or
        /// whitespace-only name returns 0; a null name or a non-numeric remainder makes Trim or
        /// int.Parse throw.
        /// </summary>
        public static int GetAvatarID(string name)
        {
            if (name.Trim().Length == 0)
            {
                return 0;
            }
            return int.Parse(name.Substring(2));
        }

        /// <summary>
        /// Time-window weight floor. ageList holds descending thresholds for the current weight and
        /// limitList the fraction that may be lost in each band; the first threshold the weight
        /// exceeds sets a floor of weight * (1 - fraction), kept only if higher than the floor
        /// already in curWeight. At or below the last threshold the floor is weight - 3 and
        /// percentage is cleared. Example for sex 0 within 10 days: weight 90 passes the 80
        /// threshold, giving 90 * 0.94 = 84.6.
        /// </summary>
        private static void CheckAgeByTime(float weight, List<float> ageList, List<float> limitList, bool curPercent,
            float curWeight, out bool percentage, out float recordWeight)
        {
            recordWeight = curWeight;
            percentage = curPercent;
            // With fewer than three thresholds or fractions the incoming values come back
            // unchanged instead of indexing past the lists.
            if (ageList.Count < 3 || limitList.Count < 3)
            {
                return;
            }

            if (weight > ageList[0])
            {
                recordWeight = Mathf.Max(weight * (1 - limitList[0]), recordWeight);
            }
            else if (weight > ageList[1])
            {
                recordWeight = Mathf.Max(weight * (1 - limitList[1]), recordWeight);
            }
            else if (weight > ageList[2])
            {
                recordWeight = Mathf.Max(weight * (1 - limitList[2]), recordWeight);
            }
            else
            {
                percentage = false;
                recordWeight = Mathf.Max(weight - 3, recordWeight);
            }
        }
        /// <summary>
        /// Works out the lowest weight a rider may change to. The age and sex floor from
        /// CheckAgeBySex comes first; the date of the last change, read from PlayerPrefs per user
        /// id, then adds a time-based floor: under 10 days the 8/6/5 % bands, under 90 days the
        /// 15/12/8 % bands, and from 90 days on nothing more. -1 means no floor applies or no user
        /// is logged in. percentage ends false when changeWeight fell below the age and sex floor
        /// or the current weight sits at or below the lowest band threshold.
        /// </summary>
        public static float CheckWeightAvailable(float changeWeight, int sex, int age, float weight, int height, out bool percentage)
        {
            percentage = true;
            float recordWeight = -1;
            // Without a logged-in user there is no id to key the stored date on, so the check
            // returns -1 before any floor is computed.
            if (GameController.manager.userInfo == null)
            {
                return -1;
            }


            // sex 0 passes 43 as the under-19 floor and any other value passes 35.
            if (sex == 0)
            {
                CheckAgeBySex(age, 43, changeWeight, height, out percentage, out recordWeight);
            }
            else
            {
                CheckAgeBySex(age, 35, changeWeight, height, out percentage, out recordWeight);
            }

            DateTime curTime = DateTime.Now;
            string preDate;
            TimeSpan tSpan;
            //檢查上次修改時間
            try
            {
                // Reads the last change date stored per user as "yyyy.M.d" text. When nothing is
                // stored, the "not find" default cannot be parsed, ParseExact throws, and the
                // catch returns just the age and sex floor, or -1.
                preDate = PlayerPrefs.GetString("weightChangeChangeDateDetail" + GameController.manager.userInfo.id.ToString(), "not find");
                tSpan = curTime - DateTime.ParseExact(preDate, "yyyy.M.d", CultureInfo.CurrentCulture);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                if (Mathf.Approximately(recordWeight, -1))
                {
                    return -1;
                }
                else return recordWeight;
            }

            // Recent changes get the tighter fractions; sex 0 uses weight thresholds 100/80/60 and
            // every other value 80/60/40.
            if (tSpan.TotalDays < 10)
            {
                //特殊修改模式
                if (sex == 0)
                {
                    // percentage and recordWeight go in by value and come back through out, so the
                    // time-based floor builds on the age and sex result instead of replacing it.
                    CheckAgeByTime(weight, new List<float>() { 100, 80, 60 }, new List<float>() { 0.08f, 0.06f, 0.05f },
                        percentage, recordWeight, out percentage, out recordWeight);
                }
                else
                {
                    CheckAgeByTime(weight, new List<float>() { 80, 60, 40 }, new List<float>() { 0.08f, 0.06f, 0.05f },
                        percentage, recordWeight, out percentage, out recordWeight);
                }
            }
            else if (tSpan.TotalDays < 90)
            {
                if (sex == 0)
                {
                    CheckAgeByTime(weight, new List<float>() { 100, 80, 60 }, new List<float>() { 0.15f, 0.12f, 0.08f },
                        percentage, recordWeight, out percentage, out recordWeight);
                }
                else
                {
                    CheckAgeByTime(weight, new List<float>() { 80, 60, 40 }, new List<float>() { 0.15f, 0.12f, 0.08f },
                        percentage, recordWeight, out percentage, out recordWeight);
                }
            }
            return recordWeight;
        }

        /// <summary>
        /// Device type code for the current connection. In spinning mode it is 1 if a spinning bike
        /// is registered and connected, else 0. Otherwise it follows the default power device: 0
        /// when its UUID is empty, unknown or not connected; when connected, defaultPowerDevice
        /// values of 2 or more come back plus one (2 gives 3), and lower values collapse to 1.
        /// </summary>
        public static int GetDeviceType()
        {
            if (BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike)
            {
                if (BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike) != null
                    && BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike).connectStatus == (int)ConnectStatus.Connected)
                    return 1;
                else return 0;
            }
            else
            {
                if (BLEBridge.manager.defaulPowerDeviceUUID == "")
                    return 0;
                if (BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID) == null)
                    return 0;
                if (BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID).connectStatus ==
                    (int)ConnectStatus.Connected)
                {

                    if (BLEBridge.manager.defaultPowerDevice >= 2)
                    {
                        return BLEBridge.manager.defaultPowerDevice + 1;
                    }
                    //功率设备非主测设备用户均视为主测设备，数固为1
                    else
                    {
                        return 1;
                    }
                }
                else return 0;
            }
        }

        #region Map Painting
        /// <summary>
        /// Maps a map id from AssetbundleManager.BundleMapType to a scene build index through
        /// sceneDict; any other id falls back to DEFAULTMAP_IDX.
        /// </summary>
        public static int GetTargetSence(uint mapId)
        {
            Debug.Log("MAP ID IS : " + mapId);
            if (sceneDict.ContainsKey(mapId))
                return sceneDict[mapId];
            else return DEFAULTMAP_IDX;
        }

        /// <summary>
        /// Returned by GetCurrentSceneMapType from the active scene's build index; None covers
        /// every scene not matching the index constants.
        /// </summary>
        public enum TargetSceneMapType
        {
            DefaultMap,
            JianDe,
            ShangHai,
            None,
            DaBaiShu
        }

        /// <summary>
        /// Activity type of a ride record, written by LanveviaSTEncoder.WriteActStart into the
        /// record file's act-start packet.
        /// </summary>
        public enum activity_type : uint
        {
            ACTIVITY_TYPE_FREERIDE = 1,
            ACTIVITY_TYPE_SEG_EXERCISE = 2,
            ACTIVITY_TYPE_COMPETITION = 3,
            ACTIVITY_TYPE_BASIC_COMPETITION = 4,
            ACTIVITY_TYPE_WORKOUT = 5,
            ACTIVITY_TYPE_COORDINATE_WORKOUT = 6,
            ACTIVITY_TYPE_ONLINE_MATCH = 7,
        }

        /// <summary>
        /// Only the three bundle map types listed get a dedicated scene; GetTargetSence sends every
        /// other id to the default map.
        /// </summary>
        private static Dictionary<uint, int> sceneDict = new Dictionary<uint, int>
        {
            {(uint)AssetbundleManager.BundleMapType.GreenwayBundle, DEFAULTMAP_IDX},
            {(uint)AssetbundleManager.BundleMapType.ShanghaiBundle, SHANGHAI_IDX},
            {(uint)AssetbundleManager.BundleMapType.JiandeBundle, JIANDE_IDX},
        };

        /// <summary>
        /// Classifies the active scene by build index: 4, 5 and 6 (the three DEFAULTMAP constants)
        /// are the default map, 7 Shanghai, 8 Jiande, anything else None.
        /// </summary>
        public static TargetSceneMapType GetCurrentSceneMapType()
        {
            int curScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
            if (curScene == DEFAULTMAP_IDX ||
                curScene == DEFAULTMAP_LOW_IDX || 
                curScene == DEFAULTMAP_QCTL_IDX)
            {
                return TargetSceneMapType.DefaultMap;
            }
            else if (curScene == SHANGHAI_IDX)
            {
                return TargetSceneMapType.ShangHai;
            }
            else if (curScene == JIANDE_IDX)
            {
                return TargetSceneMapType.JianDe;
            }
            else return TargetSceneMapType.None;
        }


        /// <summary>
        /// Number of route points to paint when the painted length is capped by total. If the
        /// remaining total is shorter than this route, the count is the same fraction of
        /// positionCount (200 points on a route 1000 long with total 250 gives 50); otherwise the
        /// whole route counts and its length is taken off total through ref, so the next route
        /// starts from what is left. PaintMap performs the same arithmetic inline.
        /// </summary>
        private static int GetPosCount(LineRenderer route, bool shouldCalDis, ref float total)
        {
            int posCount = route.positionCount;
            if (shouldCalDis)
            {

                float curTotalDis
                    = route.GetComponent<RouteMinTrace>().totalDistance;
                if (total < curTotalDis)
                {
                    posCount =
                        (int)((route.positionCount * (total / curTotalDis)));
                }
                else
                {

                    total -= curTotalDis;

                }
                posCount = (int)Mathf.Min(posCount, route.positionCount);

            }
            return posCount;
        }

        /// <summary>
        /// Coroutine form of the painting step: lifts one point per frame to y = 20, keeping x and
        /// z. direction true walks forward from the first point; false walks back from the last
        /// point and covers the final posCount points.
        /// </summary>
        private static IEnumerator ShowPoint(bool direction, int posCount, LineRenderer route)
        {
            if (direction)
            {
                for (int index = 0; index < posCount; index++)
                {
                    Vector3 pos = route.GetPosition(index);
                    route.SetPosition(index, new Vector3(pos.x, 20, pos.z));
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                for (int index = route.positionCount - 1;
                    index >= route.positionCount - posCount;
                    index--)
                {
                    Vector3 pos = route.GetPosition(index);
                    route.SetPosition(index, new Vector3(pos.x, 20, pos.z));
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Marks a chain of minimap routes. After one end-of-frame wait and a reset of
        /// mapController, each route id in lines is fetched and its points lifted to y = 20,
        /// forwards or backwards according to directions at the same index; the first route also
        /// sets the start. With a positive totalDitance painting stops partway along the route
        /// where that distance runs out, and SetEnd receives that route, its direction and the
        /// distance reached into it; otherwise routes are painted in full and the last one ends the
        /// chain.
        /// </summary>
        public static IEnumerator PaintMap(
            RouteMinMap mapController, List<int> lines, List<bool> directions, float totalDitance = -1.0f)
        {
            yield return new WaitForEndOfFrame();
            mapController.Reset();
            // total is consumed route by route; the default -1, or any value that is not positive,
            // turns distance capping off.
            float total = totalDitance;
            bool shouldCalDis = total > 0;
            int endIdx = lines.Count - 1;
            for (int i = 0; i < lines.Count; i++)
            {

                LineRenderer route = mapController.GetRoadById(lines[i]);

                if (route == null)
                {
                    UnityEngine.Debug.LogError("route not found");
                    break;
                }

                if (i == 0)
                {
                    mapController.SetStart(route, directions[i]);
                }

                int posCount = route.positionCount;

                // Worked example: routes of length 1000 and 800 with totalDitance 1300. The first
                // is fully covered and total drops to 300; the second is cut to 300 / 800 = 37.5 %
                // of its points, truncated to an int, endIdx becomes 1 and the loop breaks after
                // painting it.
                if (shouldCalDis)
                {
                    float curTotalDis
                        = route.GetComponent<RouteMinTrace>().totalDistance;
                    if (total < curTotalDis)
                    {
                        posCount =
                            (int)((route.positionCount * (total / curTotalDis)));
                        endIdx = i;
                    }
                    else
                    {

                        total -= curTotalDis;
                    }
                    posCount = (int)Mathf.Min(posCount, route.positionCount);

                }

                if (directions[i])
                {
                    for (int index = 0; index < posCount; index++)
                    {
                        Vector3 pos = route.GetPosition(index);
                        route.SetPosition(index, new Vector3(pos.x, 20, pos.z));
                    }
                }
                else
                {
                    // Backward routes paint their last posCount points, from the end of the line
                    // toward its start.
                    for (int index = route.positionCount - 1;
                        index >= route.positionCount - posCount;
                        index--)
                    {
                        Vector3 pos = route.GetPosition(index);
                        route.SetPosition(index, new Vector3(pos.x, 20, pos.z));
                    }

                }
                // endIdx only leaves its initial last index when the distance runs out, so this
                // break ends the loop at the partially painted route.
                if (endIdx == i)
                {
                    break;
                }
            }

            int lastIdx = endIdx;
            LineRenderer lastRoute
                = mapController.GetRoadById(lines[lastIdx]);
            bool lastDirection = directions[lastIdx];
            // −1 tells SetEnd there is no partial end. Otherwise total now holds the distance
            // reached into the route it ends on, because it was not reduced for the route it fell
            // short of.
            float endRatio = -1;
            if (shouldCalDis)
            {
                endRatio = total;
            }
            mapController.SetEnd(lastRoute, lastDirection, endRatio);

            yield break;
        }
        #endregion

        /// <summary>
        /// Estimates FTP from the exercise identified by id. ExerForPower takes 90 % of
        /// AvgPower8min and ExerForPower20 takes 95 % of AvgPower20min, both only once
        /// recordUploadMan reports the activity finished, otherwise 0. ExerForPower4 returns
        /// AvgPower4min clamped at 0 with no finish check, and unknown ids give 0. Example:
        /// AvgPower8min 250 after a finished activity gives 225.
        /// </summary>
        public static float GetFTPById(long id)
        {
            UnityEngine.Debug.Log("id : " + id);

            switch(id)
            {
                case ((long)Exercises.ExerForPower):
                    {
                        UnityEngine.Debug.Log("GameController.manager.recordUploadMan.activityFinish : " + GameController.manager.recordUploadMan.activityFinish);
                        UnityEngine.Debug.Log("BikeManager.manager.statsData.AvgPower8min : " + BikeManager.manager.statsData.AvgPower8min);
                        if (GameController.manager.recordUploadMan.activityFinish)
                            return BikeManager.manager.statsData.AvgPower8min * 0.9f;
                        else return 0;
                    }
                case ((long)Exercises.ExerForPower20):
                    {
                        if (GameController.manager.recordUploadMan.activityFinish)
                            return BikeManager.manager.statsData.AvgPower20min * 0.95f;
                        else return 0;
                    }
                case ((long)Exercises.ExerForPower4):
                    {
                        return Mathf.Max(BikeManager.manager.statsData.AvgPower4min, 0);
                    }
                // Averages two 480-entry windows of powerlst, indices 900–1379 and 1680–2159, and
                // scales their mean by 0.9; powerlst must hold at least 2160 entries or the
                // indexer throws. Example: window averages 200 and 220 give (200 + 220) / 2 * 0.9
                // = 189.
                case ((long)Exercises.ExerFanwaiTest):
                    {
                        if (GameController.manager.recordUploadMan.activityFinish)
                        {
                            float sum1 = 0, sum2 = 0;
                            for (int i = (15 * 60); i < (23 * 60); i++)
                            {
                                sum1 += BikeManager.manager.statsData.powerlst[i];
                            }
                            float avg1 = sum1 / (8 * 60);
                            for (int i = (28 * 60); i < (36 * 60); i++)
                            {
                                sum2 += BikeManager.manager.statsData.powerlst[i];
                            }
                            float avg2 = sum2 / (8 * 60);

                            return ((avg1 + avg2) / 2f) * 0.9f;
                        }
                        else return 0;
                    }

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Runs f on GameController.manager's coroutine scheduler once pre returns true. The
        /// returned Coroutine lets the caller stop it with StopCoroutine before f fires.
        /// </summary>
        public static UnityEngine.Coroutine DelayExecute(NoneParamFunction f, Func<bool> pre)
        {
            return GameController.manager.StartCoroutine(DelayExecuting(f, pre));
        }

        private static IEnumerator DelayExecuting(NoneParamFunction f, Func<bool> pre)
        {
            // The two null yields delay f by at least two frames even if pre is already true;
            // WaitUntil then evaluates pre once per frame.
            yield return null;
            yield return null;
            yield return new WaitUntil(pre);
            f.Invoke();
        }

        /// <summary>
        /// Maps difficulty levels 1 to 5 to translated labels; any other value gives an empty
        /// string.
        /// </summary>
        public static string GetDifficulty(int diff)
        {
            switch (diff)
            {
                case 1: return I18N.manager.GetText("GearW-classic");
                case 2: return I18N.manager.GetText("BLS_368");
                case 3: return I18N.manager.GetText("BLS_369");
                case 4: return I18N.manager.GetText("BLS_370");
                case 5: return I18N.manager.GetText("BLS_371");
                default: return "";
            }
        }

        /// <summary>
        /// Animates slider forward by delta in total, wrapping to 0 whenever maxValue would be
        /// passed. Each frame's step is delta * deltaTime * speed, so steps shrink as the remaining
        /// delta shrinks, and a step never exceeds the remaining delta. func runs on every frame
        /// where the slider sits at 0 before the step is added, which includes each wrap.
        /// </summary>
        public static IEnumerator SlideMoveToValue(Slider slider, float delta, float speed, NoneParamFunction func)
        {
            while (delta > 0)
            {
                float tmp = delta * UnityEngine.Time.deltaTime * speed;
                if (tmp > delta)
                {
                    tmp = delta;
                }
                float maxValue = slider.maxValue;
                // Wrap: the part beyond maxValue is carried over and the slider restarts from 0.
                // Example: maxValue 100, value 90 and step 30 give step 30 + 90 - 100 = 20 and
                // value 0, then 20 after the add below; the loop repeats for a step longer than a
                // full range.
                while (slider.value + tmp > maxValue)
                {
                    tmp = tmp + slider.value - maxValue;
                    slider.value = 0;
                }
                if (Mathf.Approximately(slider.value, 0) && func != null)
                {
                    func();
                }
                slider.value += tmp;
                delta -= tmp;
                yield return null;
            }
        }

        /// <summary>
        /// Picks the colour band for ratio r, with bicycle thresholds in bicycle mode and finer
        /// spinning thresholds otherwise. Tests are strict, so a value equal to a threshold falls
        /// in the lower band: bicycle r = 0.91 gives index 2 and r = 1.0 gives 3; spinning r = 1.0
        /// gives 7. GetFTPColorIdx repeats these thresholds and must be changed with them.
        /// </summary>
        public static Color GetFTPColor(float r)
        {
            if (BLEBridge.manager.ConnectMode == ConnectMode.Bicycle)
            {
                if (r > 1.51f)
                {
                    return ColorFromString(ftpBikeColorStr[6]);
                }
                else if (r > 1.21f)
                {
                    return ColorFromString(ftpBikeColorStr[5]);
                }
                else if (r > 1.06f)
                {
                    return ColorFromString(ftpBikeColorStr[4]);
                }
                else if (r > 0.91f)
                {
                    return ColorFromString(ftpBikeColorStr[3]);
                }
                else if (r > 0.76f)
                {
                    return ColorFromString(ftpBikeColorStr[2]);
                }
                else if (r > 0.56f)
                {
                    return ColorFromString(ftpBikeColorStr[1]);
                }
                else
                {
                    return ColorFromString(ftpBikeColorStr[0]);
                }
            }
            else
            {
                if (r > 1.06f)
                {
                    return ColorFromString(ftpSpinColorStr[8]);
                }
                else if (r > 0.99f)
                {
                    return ColorFromString(ftpSpinColorStr[7]);
                }
                else if (r > 0.91f)
                {
                    return ColorFromString(ftpSpinColorStr[6]);
                }
                else if (r > 0.84f)
                {
                    return ColorFromString(ftpSpinColorStr[5]);
                }
                else if (r > 0.76f)
                {
                    return ColorFromString(ftpSpinColorStr[4]);
                }
                else if (r > 0.66f)
                {
                    return ColorFromString(ftpSpinColorStr[3]);
                }
                else if (r > 0.56f)
                {
                    return ColorFromString(ftpSpinColorStr[2]);
                }
                else if (r > 0.45f)
                {
                    return ColorFromString(ftpSpinColorStr[1]);
                }
                else
                {
                    return ColorFromString(ftpSpinColorStr[0]);
                }
            }
        }

        /// <summary>
        /// Same thresholds as GetFTPColor, returning the band index, 0–6 for bicycle and 0–8
        /// otherwise, so it can index the array from GetColors, which picks its palette by the same
        /// mode check.
        /// </summary>
        public static int GetFTPColorIdx(float r)
        {
            if (BLEBridge.manager.ConnectMode == ConnectMode.Bicycle)
            {
                if (r > 1.51f)
                {
                    return 6;
                }
                else if (r > 1.21f)
                {
                    return 5;
                }
                else if (r > 1.06f)
                {
                    return 4;
                }
                else if (r > 0.91f)
                {
                    return 3;
                }
                else if (r > 0.76f)
                {
                    return 2;
                }
                else if (r > 0.56f)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (r > 1.06f)
                {
                    return 8;
                }
                else if (r > 0.99f)
                {
                    return 7;
                }
                else if (r > 0.91f)
                {
                    return 6;
                }
                else if (r > 0.84f)
                {
                    return 5;
                }
                else if (r > 0.76f)
                {
                    return 4;
                }
                else if (r > 0.66f)
                {
                    return 3;
                }
                else if (r > 0.56f)
                {
                    return 2;
                }
                else if (r > 0.45f)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Only ExerForPower20 has a heart-rate result, the trainingMan test average; every other
        /// id gives 0.
        /// </summary>
        public static float GetHeartRateById(long id)
        {
            if (id == (long)Exercises.ExerForPower20)
            {
                return GameController.manager.trainingMan.avgHeartRateForTest;
            }
            return 0f;

        }

        /// <summary>
        /// Reference heart rate for the logged-in user only; any other id gives 0. heartRateType 0
        /// uses MHR, or 220 - age when MHR is 0 (age 40 gives 180); every other type value returns
        /// LTHR.
        /// </summary>
        public static float GetStandardHeartRate(uint userinfoId)
        {
            if (userinfoId != GameController.manager.userInfo.id)
            {
                return 0;
            }
            else
            {
                //0为以MHR为标准
                if (GameController.manager.userInfo.heartRateType == 0)
                {
                    if (GameController.manager.userInfo.MHR != 0)
                    {
                        return GameController.manager.userInfo.MHR;
                    }
                    else
                    {
                        return 220 - GameController.manager.userInfo.age;
                    }
                }
                else//1为以LTHR为标准
                {
                    return GameController.manager.userInfo.LTHR;
                }
            }
        }

        /// <summary>
        /// Heart-rate bands on ratio r over hearColorStr, with strict thresholds at 0.5, 0.6, 0.7,
        /// 0.8 and 0.9. GetHeartRateColor uses the same palette with thresholds 0.01 higher, so r =
        /// 0.905 is band 5 here but band 4 there.
        /// </summary>
        public static Color GetMHRColor(float r)
        {
            if (r > 0.9f)
            {
                return ColorFromString(hearColorStr[5]);
            }
            else if (r > 0.8f)
            {
                return ColorFromString(hearColorStr[4]);
            }
            else if (r > 0.7f)
            {
                return ColorFromString(hearColorStr[3]);
            }
            else if (r > 0.6f)
            {
                return ColorFromString(hearColorStr[2]);
            }
            else if (r > 0.5f)
            {
                return ColorFromString(hearColorStr[1]);
            }
            else
            {
                return ColorFromString(hearColorStr[0]);
            }
        }

        /// <summary>
        /// LTHR bands reuse the bicycle power palette whatever the connect mode, with strict
        /// thresholds from 0.82 up to 1.06; r = 1.0 exactly lands in band 3.
        /// </summary>
        public static Color GetLTHRColor(float r)
        {
            if (r > 1.06f)
            {
                return ColorFromString(ftpBikeColorStr[6]);
            }
            else if (r > 1.03f)
            {
                return ColorFromString(ftpBikeColorStr[5]);
            }
            else if (r > 1f)
            {
                return ColorFromString(ftpBikeColorStr[4]);
            }
            else if (r > 0.94f)
            {
                return ColorFromString(ftpBikeColorStr[3]);
            }
            else if (r > 0.89f)
            {
                return ColorFromString(ftpBikeColorStr[2]);
            }
            else if (r > 0.82f)
            {
                return ColorFromString(ftpBikeColorStr[1]);
            }
            else
            {
                return ColorFromString(ftpBikeColorStr[0]);
            }
        }

        /// <summary>
        /// Fill colour for a booking ratio. Thresholds here are inclusive, unlike the colour bands
        /// above: 2 and above, 1 and above, 0.8 and above, and everything lower, NaN included, get
        /// the four colours in that order.
        /// </summary>
        public static Color GetColorForOrder(float rate)
        {
            if (rate >= 2)
            {
                return new Color(255 / 255.0f, 216 / 255.0f, 54 / 255.0f);
            }
            else if (rate >= 1)//1为此订单人数满员
            {
                return new Color(255 / 255.0f, 75 / 255.0f, 95 / 255.0f);
            }
            else if (rate >= 0.8)//超过0.8为即将满员
            {
                return new Color(255 / 255.0f, 116 / 255.0f, 54 / 255.0f);
            }
            return new Color(42 / 255.0f, 229 / 255.0f, 118 / 255.0f);
        }

        /// <summary>
        /// Moves current toward target by a fixed step without passing it, so repeated calls
        /// approach at a constant rate, not a proportional one. Example: current 10, target 12,
        /// change 5 returns 12; current 10, target 2, change 5 returns 5. Equal values come back
        /// unchanged.
        /// </summary>
        public static float LerpToTarget(float current, float target, float change)
        {
            if (current > target)
            {
                current -= change;
                if (current < target)
                {
                    current = target;
                }
            }
            else if (current < target)
            {
                current += change;
                if (current > target)
                {
                    current = target;
                }
            }
            return current;
        }

        /// <summary>
        /// Parsed palette for the current mode: 7 colours for bicycle, 9 otherwise, in the index
        /// order that GetFTPColorIdx returns.
        /// </summary>
        public static Color[] GetColors()
        {
            string[] ftpStrs;
            if (BLEBridge.manager.ConnectMode == ConnectMode.Bicycle)
            {
                ftpStrs = ftpBikeColorStr;
            }
            else
            {
                ftpStrs = ftpSpinColorStr;
            }
            var ret = new Color[ftpStrs.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = ColorFromString(ftpStrs[i]);
            }
            return ret;
        }

        /// <summary>
        /// Same six colours as GetMHRColor with every threshold raised by 0.01; r at or below 0.51
        /// gives band 0.
        /// </summary>
        public static Color GetHeartRateColor(float r)
        {
            if (r > 0.91f)
            {
                return ColorFromString(hearColorStr[5]);
            }
            else if (r > 0.81f)
            {
                return ColorFromString(hearColorStr[4]);
            }
            else if (r > 0.71f)
            {
                return ColorFromString(hearColorStr[3]);
            }
            else if (r > 0.61f)
            {
                return ColorFromString(hearColorStr[2]);
            }
            else if (r > 0.51f)
            {
                return ColorFromString(hearColorStr[1]);
            }
            else
            {
                return ColorFromString(hearColorStr[0]);
            }
        }

        //检验字符串是否合规，返回布尔值
        public static bool JudgeStringAvailable(string s, int min, int max)
        {
            // Weighted length: characters up to 127 count 1 and all others 2, so "ab" plus one CJK
            // character counts 4. Each UTF-16 code unit is counted on its own, so a character
            // stored as a surrogate pair counts 4. Both bounds are inclusive.
            int length = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] <= 127)
                    length++;
                else
                    length += 2;
            }
            if (length >= min && length <= max)
                return true;
            return false;
        }


        /// <summary>
        /// Same weighting for the upper bound, but the lower bound is checked against the plain
        /// char count: a single CJK character with min 2 is tooShort even though its weighted
        /// length is 2.
        /// </summary>
        public static LengthState JudgeString(this string s, int min, int max)
        {
            int length = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] <= 127)
                    length++;
                else
                    length += 2;
            }
            if (s.Length < min)
                return LengthState.tooShort;
            if (length > max)
                return LengthState.tooLong;
            return LengthState.normal;
        }

        /// <summary>
        /// Parses "#RRGGBB" or "#RRGGBBAA" text, skipping the first character unchecked, into a
        /// Color with each channel divided by 255, and caches it under the exact string, so
        /// differently cased spellings are parsed and stored separately. A missing alpha pair makes
        /// Substring throw inside the try, and the catch falls back to alpha 1. Text too short or
        /// not hex in the first three pairs throws to the caller and nothing is cached.
        /// </summary>
        public static Color ColorFromString(this string s)
        {
            if (colorCache == null)
            {
                colorCache = new Dictionary<string, Color>();
            }
            if (colorCache.ContainsKey(s))
            {
                return colorCache[s];
            }
            NumberStyles style = NumberStyles.HexNumber;
            int r = int.Parse(s.Substring(1, 2), style);
            int g = int.Parse(s.Substring(3, 2), style);
            int b = int.Parse(s.Substring(5, 2), style);
            try
            {
                int a = int.Parse(s.Substring(7, 2), style);
                Color ret = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
                colorCache[s] = ret;
                return ret;
            }
            catch
            {
                Color ret = new Color(r / 255f, g / 255f, b / 255f, 1f);
                colorCache[s] = ret;
                return ret;
            }

        }

        /// <summary>
        /// Same parse with alpha supplied by the caller; any alpha pair in the text is not read.
        /// Example: a = 0.75 is stored under key 7, so alphas within the same tenth share one inner
        /// dictionary.
        /// </summary>
        public static Color ColorFromString(this string s, float a)
        {
            if (colorCacheWithAlphg == null)
            {
                colorCacheWithAlphg = new Dictionary<int, Dictionary<string, Color>>();
            }

            int key = (int)(a * 10);
            Dictionary<string, Color> dict;

            if (colorCacheWithAlphg.ContainsKey(key))
            {
                dict = colorCacheWithAlphg[key];
                if (dict.ContainsKey(s))
                    return dict[s];
            }
            else
            {
                dict = new Dictionary<string, Color>();
                colorCacheWithAlphg[key] = dict;
            }

            NumberStyles style = NumberStyles.HexNumber;
            int r = int.Parse(s.Substring(1, 2), style);
            int g = int.Parse(s.Substring(3, 2), style);
            int b = int.Parse(s.Substring(5, 2), style);
            Color ret = new Color(r / 255f, g / 255f, b / 255f, a);
            dict[s] = ret;
            return ret;

        }

        /// <summary>
        /// Destroys children from startIndex on. They are collected first because detaching changes
        /// childCount and the child indices while looping; SetParent(null) takes them out of the
        /// hierarchy at once, so childCount is already reduced when this returns, although
        /// Object.Destroy only completes at the end of the frame.
        /// </summary>
        public static void DeleteChildren(this Transform t, int startIndex = 0)
        {
            List<Transform> removeList = new List<Transform>();
            for (int i = startIndex; i < t.childCount; i++)
            {
                removeList.Add(t.GetChild(i));
            }
            foreach (var childTransform in removeList)
            {
                childTransform.SetParent(null);
                UnityEngine.Object.Destroy(childTransform.gameObject);
            }
        }

        /// <summary>
        /// Treats ts as whole seconds since the Unix epoch in UTC, converts to local time through
        /// TimeZone.CurrentTimeZone and formats with the given .NET format string; ts 0 gives the
        /// epoch moment in local time.
        /// </summary>
        public static string TimeStampToTimeStr(this long ts, string format)
        {
            DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(
                new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ts * 1000));
            return time.ToString(format);
        }

        /// <summary>
        /// Widens the float to double and forwards to the double overload.
        /// </summary>
        public static string SecondToStirngWithFormat(this float sec, string format = "h:m:s:c")
        {
            return SecondToStirngWithFormat((double)sec, format);
        }

        /// <summary>
        /// Formats a duration in seconds. Only the four listed patterns are accepted, compared
        /// after lower-casing; an unknown pattern or a negative value returns a message string
        /// instead of throwing. Example: 3725.456 s gives "01:02:05:45" for h:m:s:c, "62:05.45" for
        /// m:s:c (dot before the hundredths), "01:02:05" for h:m:s and "62:05" for m:s. Only
        /// TimeSpan.Hours, which runs 0–23, is read, so whole days do not appear in the text.
        /// </summary>
        public static string SecondToStirngWithFormat(this double sec, string format = "h:m:s:c")
        {
            format = format.ToLower();
            List<string> formatList = new List<string>();
            formatList.Add("h:m:s:c");
            formatList.Add("m:s:c");
            formatList.Add("h:m:s");
            formatList.Add("m:s");

            if (!formatList.Contains(format))
            {
                return "Time with Error Format, Add To Config First";
            }
            if (sec < 0)
            {
                return "Parmater 'Sec' Error, greater than or equal to 0 plz";
            }

            TimeSpan time = new TimeSpan((long)(sec * TimeSpan.TicksPerSecond));
            int milliSec = (int)(1000 * sec);
            int iSec = (int)sec;
            // centSec holds the milliseconds within the current second, 456 in the example;
            // dividing by 10 below gives truncated hundredths.
            int centSec = milliSec - iSec * 1000;
            string ret = "";
            switch (format)
            {
                case "h:m:s:c": ret = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":"
                        + time.Seconds.ToString("00") + ":" + (centSec / 10).ToString("00"); break;
                case "m:s:c": ret = (time.Hours * 60 + time.Minutes).ToString("00") + ":"
                        + time.Seconds.ToString("00") + "." + (centSec / 10).ToString("00"); break;
                case "h:m:s": ret = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00")
                        + ":" + time.Seconds.ToString("00"); break;
                case "m:s": ret = (time.Hours * 60 + time.Minutes).ToString("00") + ":"
                        + time.Seconds.ToString("00"); break;
            }
            return ret;
        }

        /// <summary>
        /// Downloads url to desFilePath after deleting any existing file there. On a network error
        /// failCallBack runs; otherwise, once the request is done, the response bytes, already
        /// fully in memory, are copied to disk in 20 KB chunks with a progress line logged per
        /// chunk, and completeCallback runs. An exception while writing is logged and routed to
        /// failCallBack.
        /// </summary>
        public static IEnumerator DownLoadFile(
            string url, string desFilePath,
            NoneParamFunction completeCallback = null,
            NoneParamFunction failCallBack = null)
        {
            const int bufferSize = 20 * 1024;
            if (File.Exists(desFilePath))
            {
                DeleteFile(desFilePath);
            }
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.isNetworkError)
            {
                if (failCallBack != null)
                {
                    failCallBack();
                }
            }
            else if (request.isDone)
            {
                try
                {
                    byte[] bytes = request.downloadHandler.data;

                    int readLength = 0;//记录读取返回实际读取的大小
                    byte[] buffer = new byte[bufferSize];
                    using (FileStream fstream = new FileStream(desFilePath, FileMode.Create))
                    {

                        using (Stream bstream = new System.IO.MemoryStream(bytes))
                        {
                            readLength = bstream.Read(buffer, 0, bufferSize);
                            while (readLength > 0)
                            {
                                fstream.Write(buffer, 0, readLength);
                                readLength = bstream.Read(buffer, 0, bufferSize);

                                // Progress is in units of 1024² bytes and measures what has been
                                // written to the file, since the download itself has finished by
                                // this point.
                                double receivedSize = fstream.Length * 1.0 / (1024 * 1024);
                                double totalSize = bytes.Length * 1.0 / (1024 * 1024);
                                UnityEngine.Debug.Log(string.Format("{0} {1:F}M / {2:F}M",
                                    I18N.manager.GetText("BLS_786"), receivedSize, totalSize));
                            }
                        }
                    }
                    if (completeCallback != null)
                    {
                        completeCallback();
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError(ex);
                    if (failCallBack != null)
                    {
                        failCallBack();
                    }
                }
            }
        }

        /// <summary>
        /// Play type code for the current match type. Spinning adds 100 to the SingleGamePlayType
        /// value, so a spinning workout is SingleGamePlayType.Workout + 100; competitions split
        /// into team and individual by compMan.curType. Unlisted match types return 0 with no
        /// offset.
        /// </summary>
        public static int GetPlayType(bool isSpinning)
        {
            int add = 0;
            if (isSpinning)
            {
                add = 100;
            }
            switch (GameController.manager.CurMatchType)
            {
                case MatchType.RoadChallenge:
                    return (int)SingleGamePlayType.RoadChallenge +(int)add;
                case MatchType.Competition:
                    if (GameController.manager.compMan.curType == CompetitionType.Team)
                    {
                        return (int)SingleGamePlayType.Competition_Team + (int)add;
                    }
                    else return (int)SingleGamePlayType.Competition + (int)add;
                case MatchType.Workout:
                    return (int)SingleGamePlayType.Workout + (int)add;
                case MatchType.FreeRiding:
                    return (int)SingleGamePlayType.FreeRide + (int)add;
                case MatchType.Match:
                    return (int)SingleGamePlayType.ActualSimulation + (int)add;
                case MatchType.TeamWorkout:
                    return (int)SingleGamePlayType.TeamWorkout + (int)add;
                default: return 0;

            }
        }

        /// <summary>
        /// Translated rider level; an unknown or null level falls back to the junior text, since a
        /// C# string switch matches null against no case.
        /// </summary>
        public static string GetRiderLevel(string level)
        {
            switch (level)
            {
                case "junior":
                    {
                        return I18N.manager.GetText("BLS_19");
                    }

                case "normal":
                    {
                        return I18N.manager.GetText("BLS_373");
                    }

                case "pro2":
                    {
                        return I18N.manager.GetText("BLS_16");
                    }

                case "pro1":
                    {
                        return I18N.manager.GetText("BLS_23");
                    }

                case "pro":
                    {

                        return I18N.manager.GetText("BLS_20");
                    }
            }
            return I18N.manager.GetText("BLS_19");
        }

        /// <summary>
        /// Variant with level-named text keys; "normal" maps to the "intermediate" key, and unknown
        /// values again fall back to junior.
        /// </summary>
        public static string GetPartRiderLevel(string level)
        {
            switch (level)
            {
                case "junior":
                    {
                        return I18N.manager.GetText("junior");
                    }

                case "normal":
                    {
                        return I18N.manager.GetText("intermediate");
                    }
                case "pro2":
                    {
                        return I18N.manager.GetText("pro2");
                    }

                case "pro1":
                    {
                        return I18N.manager.GetText("pro1");
                    }

                case "pro":
                    {

                        return I18N.manager.GetText("pro");
                    }
            }
            return I18N.manager.GetText("junior");
        }
        /// <summary>
        /// Deletes the file if present; a missing file is a no-op and a failed delete is only
        /// logged, so callers get no signal that it failed.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return;
            }
            try
            {
                File.Delete(filePath);
            }
            catch
            {
                UnityEngine.Debug.LogError("delete error");
            }
        }
        /// <summary>
        /// A 256x256 QR code of text, as a sprite (ZXing, as the match items draw theirs).
        /// </summary>
        public static Sprite drawQRCode(string text)
        {
            // The texture is created at the same size as the writer's output, since SetPixels32
            // expects exactly width * height pixels; Margin 0 lets the code fill the whole square.
            int size = 256;
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions { Height = size, Width = size, Margin = 0 }
            };
            Texture2D t2d = new Texture2D(size, size, TextureFormat.RGBA32, false);
            t2d.SetPixels32(writer.Write(text));
            // Apply uploads the pixels to the GPU; without it the sprite would show the texture's
            // initial contents.
            t2d.Apply();
            return Sprite.Create(t2d, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Shows or hides a CanvasGroup by alpha while also switching interactable and
        /// blocksRaycasts, so a hidden group neither draws nor takes input while its GameObject
        /// stays active.
        /// </summary>
        public static void SetCanvasGroupState(bool show, CanvasGroup cg)
        {
            if (show)
            {
                cg.alpha = 1;
                cg.interactable = true;
                cg.blocksRaycasts = true;
            }
            else
            {
                cg.alpha = 0;
                cg.interactable = false;
                cg.blocksRaycasts = false;
            }
        }
        /// <summary>
        /// English ordinal suffix for exactly 1, 2 and 3; every other number, including 21, 22 and
        /// 23, gets "th".
        /// </summary>
        public static string GetSuffix(int num)
        {
            if (num == 1)
            {
                return "st";
            }
            else if (num == 2)
            {
                return "nd";
            }
            else if (num == 3)
            {
                return "rd";
            }
            else return "th";
        }

        /// <summary>
        /// Fills parent with one item per data entry, reusing existing children by index and
        /// instantiating prefab only for the shortfall; surplus children are passed false through
        /// SetActiveFast instead of being destroyed, so later calls can reuse them. Each existing
        /// child must carry a P component. Example: 3 children and 5 entries reuse 3 and create 2;
        /// 5 children and 3 entries leave the last 2 inactive.
        /// </summary>
        public static void RenderItemList<T, P>(Transform parent, List<T> data, P prefab, __RenderItemListCallback<P, T> f)
            where P : MonoBehaviour
        {
            int childCount = parent.childCount;
            int dataCount = data.Count;
            for (int i = 0; i < dataCount; i++)
            {
                if (i < childCount)
                {
                    var t = parent.GetChild(i).GetComponent<P>();
                    t.gameObject.SetActiveFast(true);
                    f(t, data[i], i);
                }
                else
                {
                    P newOne = UnityEngine.Object.Instantiate(prefab);
                    // worldPositionStays false keeps the prefab's local layout under the new
                    // parent instead of its world position.
                    newOne.transform.SetParent(parent, false);
                    newOne.gameObject.SetActiveFast(true);
                    f(newOne, data[i], i);
                }
            }
            for (int i = dataCount; i < childCount; i++)
            {
                parent.GetChild(i).gameObject.SetActiveFast(false);
            }
        }

        /// <summary>
        /// Sprites downloaded by DownloadImage, keyed by URL; ClearImageCache only empties the
        /// dictionary.
        /// </summary>
        public static Dictionary<string, Sprite> cachedImageDic = new Dictionary<string, Sprite>();
        public static void ClearImageCache()
        {
            cachedImageDic.Clear();
        }

        /// <summary>
        /// Loads an image into img, trying cachedImageDic first. URLs not starting with "http" are
        /// ignored without calling func; on a cache hit the sprite and func are applied in the
        /// frame the coroutine starts. Otherwise the bytes are decoded into a new texture, wrapped
        /// in a sprite covering the whole texture with a centred pivot, cached, and applied. A
        /// network error ends without calling func. Two downloads of one URL started together both
        /// fetch it, and the later one replaces the cached sprite.
        /// </summary>
        public static IEnumerator DownloadImage(string url, Image img, NoneParamFunction func = null)
        {
            if (!url.StartsWith("http"))
            {
                yield break;
            }

            if (cachedImageDic.ContainsKey(url))
            {
                if (img != null)
                {
                    img.sprite = cachedImageDic[url];
                }
                if (func != null)
                {
                    func();
                }
                yield break;
            }

            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (!request.isNetworkError && request.isDone)
            {
                try
                {
                    byte[] bytes = request.downloadHandler.data;
                    // The 1x1 size is only a starting point: LoadImage resizes the texture to the
                    // decoded image.
                    Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    ImageConversion.LoadImage(tex, bytes);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    cachedImageDic[url] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    if (img != null)
                    {
                        img.sprite = cachedImageDic[url];
                    }
                    if (func != null)
                    {
                        func();
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    yield break;
                }
            }
        }

        /// <summary>
        /// Fetches url and hands the raw bytes to func, or null for a URL not starting with "http"
        /// or a network error. An exception thrown by func itself is caught and logged.
        /// </summary>
        public static IEnumerator DownloadImageAsBytes(string url, ByteParamFunction func)
        {

            if (!url.StartsWith("http"))
            {
                func(null);
                yield break;
            }

            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.isNetworkError)
            {
                func(null);
                yield break;
            }
            else if (request.isDone)
            {
                try
                {
                    byte[] bytes = request.downloadHandler.data;

                    func(bytes);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    yield break;
                }
            }
        }

        /// <summary>
        /// Returns n + 1 when n is a power of two, otherwise n unchanged: 8 gives 9, 6 gives 6. The
        /// second comparison covers a float log slightly above the exact exponent, where the
        /// ceiling overshoots by one.
        /// </summary>
        public static int UnCeilToTowPower(int n)
        {
            int temp = Mathf.CeilToInt(Mathf.Log(n, 2));
            if ((int)(Mathf.Pow(2, temp)) == n ||
                        (int)(Mathf.Pow(2, temp - 1)) == n)
                return n + 1;
            return n;
        }

        //默认为false，由于report数据，单位为min和s故chinese为false时，不会返回中文类型数据
        //根据report需求，要求时间单位为分应该包含毫无疑问，中文时间单位也该包括，如“4分” 故令chinese为true，不会删除单位到只剩数字
        public static string GetI18NTimeStr(float sec, bool chinese = false)
        {
            //以秒为计数单位，返回剩余时间小时，分钟和秒，为tabel_item_Progress添加时间使用
            int se = (int)sec;

            // Whole seconds only (125.7 becomes 125). Under a minute gives "Ns", otherwise "Mmin"
            // with "Ss" appended only when seconds remain, so 125 gives "2min5s" and 120 gives
            // "2min".
            string total_time = "";
            if (se < 60)
            {
                total_time = se.ToString() + "s";
            }
            else
            {
                int min = se / 60;
                int sec_left = se - min * 60;
                total_time = sec_left == 0 ? min.ToString() + "min" : min.ToString() + "min" + sec_left.ToString() + "s";
            }
            // Every "s" is replaced after "min", including any "s" inside the text substituted for
            // "min".
            if (chinese)
            {
                total_time = total_time.Replace("min", I18N.manager.GetText("BLS_918"));
                total_time = total_time.Replace("s", I18N.manager.GetText("BLS_919"));
            }
            return total_time;
        }

        /// <summary>
        /// Day count for a month given as numeric text. The current year and month return today's
        /// day of the month, so days after today are excluded; otherwise the Gregorian rule
        /// applies, with a 29th of February only in years divisible by 4 but not by 100, or
        /// divisible by 400. A month outside 1–12 is logged and gives 0; non-numeric text makes
        /// int.Parse throw.
        /// </summary>
        public static int GetMaxDay(string _year, string _month)
        {
            int nYear = int.Parse(_year);
            int nMonth = int.Parse(_month);
            if (nYear == DateTime.Now.Year && nMonth == DateTime.Now.Month)
            {
                return DateTime.Now.Day;
            }
            //看该年份是否为闰年
            bool isLeapYear = (nYear % 4 == 0 && nYear % 100 != 0) || (nYear % 400 == 0);
            switch (nMonth)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12: return 31;//天

                case 2:
                    if (isLeapYear) { return 29; }
                    else { return 28; }

                case 4:
                case 6:
                case 9:
                case 11: { return 30; }
                default:
                    Debug.LogError("Error month");
                    return 0;
            }
        }
        //返回当前年份有多少个月
        public static int GetMaxMonth(string _year)
        {
            // Non-numeric text makes int.Parse throw.
            if (int.Parse(_year) != DateTime.Now.Year)
            {
                return 12;
            }
            else
            {
                return DateTime.Now.Month;
            }
        }

        /// <summary>
        /// Leaves the current game: picks the exit scene from the network status, read before
        /// DisConnect is called, leaves the room, records what to return to, disconnects and loads
        /// the scene. Online play goes to SceneExitGame and offline play to SceneIndex, so the
        /// initial value 1 is always replaced.
        /// </summary>
        public static void ExitGame()
        {
            int targetScene = 1;
            if (NetworkController.manager.status != ConnectionStatus.OffLine)
            {
                targetScene = (int)SceneADM.SceneExitGame;
            }
            else
            {
                targetScene = (int)SceneADM.SceneIndex;
            }

            GameController.manager.roomMan.LeaveRoom();

            // 不是在私人地图模式上，则为不可以回座位的退出
            if (GameController.manager.enterEid <= 0)
            {
                // A new BackAnchorInfo for the current match type is filled with the
                // match-specific ids from GetBackInfoIds.
                GameController.manager.backAnchorInfo
                  = new BackAnchorInfo(GameController.manager.CurMatchType);
                List<string> ids = new List<string>();
                GetBackInfoIds(GameController.manager.CurMatchType, ref ids);
                GameController.manager.backAnchorInfo.AddIds(ids);
            }
            NetworkController.manager.DisConnect(true);

            if (targetScene == (int)SceneADM.SceneIndex)
            {
                 // Returning to the index also sets the IndexReducer page to Index and clears
                 // isChallengeMirror.
                 GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
                 GameController.manager.onlineMatchMan.isChallengeMirror = false;
            }

            //为方便测试，直接调用SceneManager
            UnityEngine.SceneManagement.SceneManager.LoadScene(targetScene);

            // enterEid is reset only after it has been read above; SceneManager.LoadScene
            // completes on the next frame, so this still runs before the new scene starts.
            GameController.manager.enterEid = -1;
        }
        /// <summary>
        /// Appends the ids that identify the current match to ids in a fixed order: a road
        /// challenge adds the line id and clears isChallengeMirror; a workout adds isMyTeamWork,
        /// catIdx, preWorkOutId, listIdx and workoutId of the selected workout; a competition adds
        /// routeType as a number, then cid and lid. Team workouts and matches add nothing.
        /// </summary>
        public static void GetBackInfoIds(MatchType type, ref List<string> ids)
        {
            if (type == MatchType.RoadChallenge)
            {
                ids.Add(GameController.manager.exerInfo.lid);
                GameController.manager.onlineMatchMan.isChallengeMirror = false;
            }
            //训练，直接退出游戏
            else if (type == MatchType.Workout)
            {
                Workout selectedWorkout = GameController.manager.trainingMan.selectedWorkout;
                ids.Add(selectedWorkout.originIdx.isMyTeamWork.ToString());
                ids.Add(selectedWorkout.originIdx.catIdx.ToString());
                ids.Add(selectedWorkout.originIdx.preWorkOutId.ToString());
                ids.Add(selectedWorkout.originIdx.listIdx.ToString());
                ids.Add(selectedWorkout.originIdx.workoutId);
            }
            else if (type == MatchType.TeamWorkout)
            {

            }

            else if (type == MatchType.Match)
            {

            }

            else if (type == MatchType.Competition)
            {
                ids.Add(((int)GameController.manager.compLegInfo.routeType).ToString());
                ids.Add(GameController.manager.compLegInfo.cid);
                ids.Add(GameController.manager.compLegInfo.lid);
            }
        }

        /// <summary>
        /// Booking label for an event. From ten minutes before startTime on (startTime scaled by
        /// 1000 to compare with GetServerTime), the Regiment texts are chosen by fill rate alone;
        /// before that an enrolled user sees OrderSucceed, otherwise the Order texts by rate. The
        /// rate is a float division, so a limit of 0 gives infinity, read as full, or NaN when
        /// nobody is enrolled, which fails both comparisons and gives the Null text.
        /// </summary>
        public static string GetEventOrderShowText(EventInfo eventInfo)
        {
            float rate = (float)eventInfo.enrolledNum / (float)eventInfo.userLimitNum;
            if(eventInfo.startTime * 1000 - 10*60*1000 <= NetworkController.manager.GetServerTime(UnityEngine.Time.fixedTime))
            {
                if (rate >= 1)//1为此订单人数满员
                {
                    return I18N.manager.GetText("RegimentOrderFull");
                }
                else if (rate >= 0.8)//超过0.8为即将满员
                {
                    return I18N.manager.GetText("RegimentOrderNervous");
                }
                return I18N.manager.GetText("RegimentOrderNull"); ;
            }
            else
            {
                if(eventInfo.enrolled)
                {
                    return I18N.manager.GetText("OrderSucceed");
                }
                if (rate >= 1)//1为此订单人数满员
                {
                    return I18N.manager.GetText("OrderFull");
                }
                else if (rate >= 0.8)//超过0.8为即将满员
                {
                    return I18N.manager.GetText("OrderNervous");
                }
                return I18N.manager.GetText("OrderNull");
            }
        }

        /// <summary>
        /// Same ids as GetBackInfoIds, except that competition routeType is converted with ToString
        /// directly; if routeType is an enum this writes its member name where GetBackInfoIds
        /// writes its number.
        /// </summary>
        public static void ExitGameAddBackInfoIds(MatchType type, ref List<string> ids)
        {
            if (type == MatchType.RoadChallenge)
            {
                ids.Add(GameController.manager.exerInfo.lid);
                GameController.manager.onlineMatchMan.isChallengeMirror = false;
            }
            //训练，直接退出游戏
            else if (type == MatchType.Workout)
            {
                Workout selectedWorkout = GameController.manager.trainingMan.selectedWorkout;
                ids.Add(selectedWorkout.originIdx.isMyTeamWork.ToString());
                ids.Add(selectedWorkout.originIdx.catIdx.ToString());
                ids.Add(selectedWorkout.originIdx.preWorkOutId.ToString());
                ids.Add(selectedWorkout.originIdx.listIdx.ToString());
                ids.Add(selectedWorkout.originIdx.workoutId);
            }
            else if (type == MatchType.TeamWorkout)
            {

            }

            else if (type == MatchType.Match)
            {

            }

            else if (type == MatchType.Competition)
            {
                ids.Add(GameController.manager.compLegInfo.routeType.ToString());
                ids.Add(GameController.manager.compLegInfo.cid.ToString());
                ids.Add(GameController.manager.compLegInfo.lid.ToString());
            }
        }

        /// <summary>
        /// Gets a leg's route bytes, first by asking Cache.Cache.GetRoadFromCache with lid and
        /// fileHash and otherwise by downloading. The cache callback reports true only if succ ran
        /// without throwing, and when GetRoadFromCache returns true the download is skipped. On
        /// either path an exception from succ calls fail and is logged.
        /// </summary>
        public static void GetCompLegData(BasicLegInfo leg, ByteParamFunction succ, NoneParamFunction fail)
        {
            //已缓存，直接获取
            if (Cache.Cache.GetRoadFromCache(leg.lid, leg.fileHash, (bytes) =>
            {
                try
                {
                    succ(bytes);
                    return true;
                }
                catch (Exception e)
                {
                    fail();
                    Debug.LogError(e);
                    return false;
                }
            }))
            {
                Debug.Log("Find From Cache");
                return;
            }

            //未缓存->请求数据
            GameController.manager.StartCoroutine(GetRouteData(leg, (bytes) =>
            {
                try
                {
                    succ(bytes);
                }
                catch (Exception e)
                {
                    fail();
                    Debug.LogError(e);
                }
                return;
            }));
        }

        /// <summary>
        /// Downloads info.fileUrl; the using block disposes the request when the coroutine ends. On
        /// success the bytes go to callback first and are then stored with SaveRoadCache under lid
        /// and fileHash. A network error is only logged, and neither callback runs.
        /// </summary>
        private static IEnumerator GetRouteData(BasicLegInfo info, ByteParamFunction callback)
        {
            Debug.Log(info.fileUrl);
            using (UnityWebRequest req = UnityWebRequest.Get(info.fileUrl))
            {
                yield return req.SendWebRequest();
                if (req.isNetworkError)
                {
                    Debug.LogError("ERROR............BABY");
                }
                else if (req.isDone)
                {
                    byte[] bytes = req.downloadHandler.data;
                    if (callback != null)
                    {
                        callback(bytes);
                    }

                    Cache.Cache.SaveRoadCache(info.lid, info.fileHash, bytes);
                }
            }
        }

        /// <summary>
        /// Builds an empty line chart under parent from the Resources prefab "Chart/EmptyGraph":
        /// legend, labels, ticks, x grid, padding and animations off, y axis growing automatically,
        /// and one series with transparent points, a thin line and gradient area shading in one
        /// colour. Axes start at 0–10 until data arrives, and Refresh applies the settings. graph
        /// and series come back through out for the caller to fill.
        /// </summary>
        public static void DrawChart(
            Transform parent, out WMG_Axis_Graph graph, out WMG_Series series)
        {
            GameObject graphGo =
                UnityEngine.Object.Instantiate(
                    UnityEngine.Resources.Load<GameObject>("Chart/EmptyGraph"));
            graphGo.transform.SetParent(parent, false);
            graph = graphGo.GetComponent<WMG_Axis_Graph>();
            graph.legend.hideLegend = true;
            graph.stretchToParent(graphGo);
            graph.autoPaddingEnabled = false;
            graph.paddingLeftRight = new Vector2(0, 0);
            graph.paddingTopBottom = new Vector2(0, 0);
            graph.xAxis.LabelType = WMG_Axis.labelTypes.ticks;
            graph.xAxis.SetLabelsUsingMaxMin = true;
            graph.autoAnimationsEnabled = false;
            graph.xAxis.hideLabels = true;
            graph.xAxis.hideTicks = true;
            graph.xAxis.hideGrid = true;
            graph.yAxis.AxisNumTicks = 6;
            graph.yAxis.hideTicks = true;
            graph.yAxis.hideLabels = true;
            graph.axisWidth = 1;
            graph.yAxis.MaxAutoGrow = true;
            graph.yAxis.MinAutoGrow = true;
            series = graph.addSeries();
            series.pointColor = ColorFromString("#ffffff", 0f);
            series.lineColor = ColorFromString("#37A0F2FF");
            series.lineScale = 0.5f;
            series.pointWidthHeight = 8;
            series.areaShadingType = WMG_Series.areaShadingTypes.Gradient;
            // areaShadingAxisValue takes yAxis.AxisMinValue as it stands now, before the minimum
            // is set to 0 further down.
            series.areaShadingAxisValue = graph.yAxis.AxisMinValue;
            series.areaShadingColor = ColorFromString("#37A0F2FF");
            series.areaShadingUsesComputeShader = false;
            graph.xAxis.AxisMinValue = 0;
            graph.yAxis.AxisMinValue = 0;
            graph.xAxis.AxisMaxValue = 10;
            graph.yAxis.AxisMaxValue = 10;
            graph.tooltipDisplaySeriesName = false;
            graph.Refresh();
        }

        /// <summary>
        /// Builds an elevation strip in elevationTransform: one Image per route id, loaded as a
        /// RouteMinTrace asset from "ElevationInfo/" + prefix + id, with layout widths proportional
        /// to each route's elevationCount. Each image gets its own material copy, so its direction,
        /// scale and offset values do not leak to other images sharing imagePrefab's material. A
        /// missing asset makes the elevation loop throw.
        /// </summary>
        public static void DrawAndSetChartValue(
            Transform elevationTransform,
            Image imagePrefab,
            RouteMinMap mapController,
            List<int> lines,
            List<bool> directions,
            string prefix = "")
        {
            DeleteChildren(elevationTransform);
            // Both extremes start at 0, so maxHeight is never below 0 and minHeight never above 0.
            float maxHeight = 0.0f;
            float minHeight = 0.0f;

            List<RouteMinTrace> route
                = new List<RouteMinTrace>();
            for (int index = 0; index < lines.Count; index++)
            {
                route.Add(
                    Resources.Load<RouteMinTrace>(
                        "ElevationInfo/" + prefix + lines[index]));
            }

            for (int index = 0; index < lines.Count; index++)
            {

                RouteMinTrace routeLine = route[index];
                if (routeLine.maxElevation > maxHeight)
                {
                    maxHeight = routeLine.maxElevation;
                }
                if (routeLine.minElevation < minHeight)
                {
                    minHeight = routeLine.minElevation;
                }
            }
            Debug.Log(minHeight);
            // Vertical scale shared by all images: 1000 / (maxHeight * 1.2), so a peak of 500
            // gives about 1.667. When every route peaks at 0 or below, maxHeight stays 0 and the
            // float division gives infinity.
            float ratio = 1000f / (maxHeight * 1.2f);
            for (int index = 0; index < lines.Count; index++)
            {

                RouteMinTrace routeLine = route[index];
                Image image
                    = UnityEngine.Object.Instantiate(imagePrefab);
                image.sprite = routeLine.tex;
                image.transform.SetParent(elevationTransform, false);
                LayoutElement currElement
                    = image.GetComponent<LayoutElement>();
                currElement.flexibleWidth = routeLine.elevationCount;
                Material mat = new Material(image.material);
                // _LineDirection is 0 for a forward route and 1 for a reversed one.
                mat.SetFloat(
                    "_LineDirection",
                    directions[index] ? 0 : 1);
                mat.SetFloat("_Ratio", ratio);
                mat.SetFloat("_isSmooth", 1f);
                mat.SetFloat("_Yoffset", minHeight);
                image.material = mat;
            }
        }

        /// <summary>
        /// MD5 of the file's contents as lowercase hex, two digits per byte; any error opening or
        /// reading the file is logged and gives an empty string.
        /// </summary>
        public static string Md5SumOfFile(string filepath)
        {
            try
            {
                byte[] retVal;
                using (var md5 = MD5.Create())
                {
                    using (var file = File.OpenRead(filepath))
                    {
                        retVal = md5.ComputeHash(file);
                    }
                }
                var sb = "";
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb += Convert.ToString(retVal[i], 16).PadLeft(2, '0');
                }
                return sb.PadLeft(32, '0');
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return "";
            }
        }
    }
}
