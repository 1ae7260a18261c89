/*
 * Shows a sliding tag as the player passes fixed distance points along a route. Start turns the
 * object off unless JHRiverManage reports the selected route as special. Update then compares the
 * player's accumulated distance with the next threshold. On crossing it, Update replaces any
 * existing SlideTagCanvas child with a new one carrying the matching title and description.
 */
using UnityEngine;
using EasyRoads3Dv3;
using Newtonsoft.Json;
using UnityEngine.UI;
using DG.Tweening;

public class JHTagSlider : MonoBehaviour
{
    public SlideTagCanvas prefab;

    public string[] titles = new string[]
        {"即将到达鸟巢",
         "即将到达天坛",
         "即将到达天津天塔",
         "即将到达天津之眼",
         "即将到达德州体育馆",
         "即将到达徐州电视塔",
         "即将到达北塔寺",
         "即将到达文昌阁",
         "即将到达常州文化中心",
         "即将到达东方之门",
         "即将到达三潭印月",
         "即将到达雷峰塔"
        };

    public string[] descs = new string[]
        {"国家体育场（鸟巢）位于北京奥林匹克公园中心区南部，为2008年北京奥运会的主体育场。",
         "天坛，世界文化遗产，全国重点文物保护单位，国家AAAAA级旅游景区，全国文明风景旅游区示范点。",
         "天津广播电视塔，津门十景之一，景名“天塔旋云”。",
         "天津之眼是世界唯一建在桥上的摩天轮，是天津的地标之一。",
         "德州体育馆总投资190万元，建筑面积2688平方米，可容纳3500名观众。",
         "徐州电视塔高200米，灯光采用先进的LED技术，可以通过发光二极管变化出任意程序和颜色。",
         "寺院整体气势雄伟，金碧辉煌；寺内雕梁画栋，匾、对林立，庭院开阔，花木丛生，廊回梯连。",
         "扬州文昌阁位于汶河路、文昌路交叉处，为江苏省扬州市地标建筑。",
         "文化中心建成后总建筑面积365000平方米，是巴黎卢浮宫的6倍。",
         "东方之门分北楼、南楼两部分，是一个外形为门的超高层建筑。",
         "三潭印月是西湖十景之一，被誉为“西湖第一胜境”。",
         "雷峰塔为吴越忠懿王钱弘俶因黄妃得子建，初名“皇妃塔”因地建于雷峰，后人改称“雷峰塔”。"
        };

    /// <summary>
    /// Ascending thresholds compared with AccumulateDistance; index i pairs with titles[i] and
    /// descs[i], so all three arrays must keep the same length and order.
    /// </summary>
    private float[] distance = new float[] { 250.0f, 1200.0f, 1470.0f, 2160.0f, 2500.0f, 2900.0f, 3350.0f, 3400.0f, 3500.0f, 3800.0f, 5900.0f, 7200.0f };


    // Use this for initialization
    int cur = -1;
    void Start()
    {
        if (!JHRiverManage.Instance.isSpecial(GameController.manager.realMapStore.selectedRoute.id))
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        float curTime = BikeManager.manager.GetPlayer().AccumulateDistance;

        // Advances at most one index per frame: at 300 with cur -1, index 0 (250) fires, and 1200
        // is not checked until the next frame.
        if (cur + 1 < distance.Length && distance[cur + 1] <= curTime)
        {
            cur++;
            // Only one tag is kept on screen; the previous one is destroyed before the new one is
            // created.
            var sameCanvas = this.transform.GetComponentInChildren<SlideTagCanvas>();
            if(sameCanvas != null)
            {
                GameObject.Destroy(sameCanvas.gameObject);
            }
            var TagCanvas = Instantiate(prefab, this.transform);
            TagCanvas.SetContent(cur, titles[cur], descs[cur]);
        }
    }
}
