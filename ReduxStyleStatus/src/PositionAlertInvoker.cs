/*
 * Shows location-triggered info. Once BikeManager has a player, it checks once per real-time
 * second whether the player is within 10 units of any transform in positionList. If the banner is
 * not already active, it shows the description for that position. The list index is also the
 * desDict key, so positionList entries must line up with keys 0 to 6; a matching index of seven or
 * more makes the lookup throw KeyNotFoundException.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Position alert invoker.
/// </summary>
public class PositionAlertInvoker : MonoBehaviour
{


    public List<Transform> positionList;

    /// <summary>
    /// Descriptive texts for the points, keyed by their index in positionList.
    /// </summary>
    Dictionary<int, string> desDict = new Dictionary<int, string>()
    {
        {0,"建德绿道：位于浙江省建德市境内，西起梅城严东关，东至乾潭镇，全长18公里，是一幅大自然绘就的山水画卷。" },
        {1,"夏日冬泳基地：基地位于紫金滩附近，距离建德新安江大坝3公里左右，是建德新安江大城区慢行系统一期工程中一个重要体验点。一幢灰白色，现代化的四层小楼很气派地伫立在新安江畔，最吸引人的是外墙上那支巨大的温度计，目测有两三层楼那么高，温度计上刻着“夏日冬泳”四个字。“这支温度计可以实时显示水温和气温，一目了然。2018年7月28日开始，位于新安江上游的全国首个夏日冬泳基地正式对外开放。" },
        {2,"新安江水电站：新安江水电站建于1957年4月，是建国后中国自行设计、自制设备、自主建设的第一座大型水力发电站。其位于杭州建德市新安江镇以西6公里的桐官峡谷中，一江碧水逶迤东去，宛如一个巨大的天然空调，给这座小城带来独特的小气候，使新安江成为名闻遐迩的旅游休闲度假胜地。" },
        {3,"大慈岩寺：坐落在建德市南面24公里，是一个佛教文化和秀山丽水结合完美的旅游胜地、素有“浙西小九华”之誉。以江南悬空寺、长谷溪流、全国第一天然立佛而闻名遐迩。" },
        {4,"七里扬帆景区：选址于建德市梅城姚坞码头，以“山青、水清、史悠、境幽”为特色，是富春江风光的精华。2000年5月，景区被国家绿化委员会办公室授予“全国绿色通道示范段”，在旅游界有“小三峡”之称。" },
        {5,"航空爱国主义教育基地：项目一期建成后将成为国内最大的封闭式纯航空主题的爱国研学教育基地，拥有国内最大的科普级飞机模拟机实验室，国内唯一的科普级空管指挥模拟机实验室。" },
        {6,"航空小镇：建德航空小镇位于建德市西南部，距建德市区18公里，规划面积3.57平方公里，建设用地面积1.39平方公里。依托千岛湖通用机场，建德正建设包括航空贸易区、航空器组装、特种飞行器研发、飞机零部件供应保税区等在内的产业区块，全面布局以航空器飞行保障、飞机驾驶执照培训、航空器托管等为服务内容的航空产业链，建设以航空产业园为核心的“航空小镇”。" }
    };
    // Use this for initialization
    void Start()
    {
        StartCoroutine(CheckPositionAlert());
    }

    IEnumerator CheckPositionAlert()
    {
        yield return new WaitUntil(() => BikeManager.manager != null && BikeManager.manager.GetPlayer()!=null);
        while (true)
        {
            if (GameController.manager.posAlert.gameObject.activeInHierarchy == false)
            {
                for (int i = 0; i < positionList.Count; i++)
                {
                    if (Vector3.Distance(BikeManager.manager.GetPlayer().transform.position, positionList[i].position) < 10f)
                    {
                        GameController.manager.posAlert.ShowWithText(desDict[i]);
                    }
                }
            }

            // A real-time wait keeps the check running even when timeScale is zero.
            yield return new WaitForSecondsRealtime(1);
        }
    }


}
