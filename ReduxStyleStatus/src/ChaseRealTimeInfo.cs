/*
 * Runs the live chase bar during a race. Show works only once: it takes the first and second
 * members from the member table and starts two endless coroutines. One lights each arrow of
 * arrowArr in turn every arrowChangeTime seconds. The other, on each frame, finds the local rider
 * through BikeManager's player and the opponent through the peers table. It then works out who
 * leads, the remaining gap and the layout spacing. The gap is the local rider's lead when the left
 * member is the user; otherwise the right rider is treated as local.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChaseRealTimeInfo : MonoBehaviour {
    public HorizontalLayoutGroup layout;
    public Text redNameText;
    public Text blueNameText;
    public Image redBg;
    public Image blueBg;
    public Sprite actArrowSp;
    public Sprite inactArrowSp;
    public Image[] arrowArr;
    public Text distanceText;

    public float arrowChangeTime;
    public float infoCheckTime;

    /// <summary>
    /// The first step moves this to 1. With three arrows the lit one goes 1, 2, 0, 1 and so on.
    /// </summary>
    private int arrowIndex=0;

    private CombatMemberInfo leftInfo;
    private CombatMemberInfo rightInfo;

    public Sprite blueBgSp;
    public Sprite redBgSp;

    private MBike leftBike;
    private MBike rightBike;

    private bool isHide=false;

    private bool isShowRealTime = false;

    public void Show() {
        if (!isShowRealTime)
        {
            gameObject.SetActive(true);
            // Only the first and second members are picked up. If either id is not in the table,
            // its field stays unset.
            foreach (var kv in GameController.manager.combatMan.members)
            {
                uint playerId = kv.Key;
                if (playerId == GameController.manager.combatMan.firstMemberId) leftInfo = GameController.manager.combatMan.members[playerId];
                else if (playerId == GameController.manager.combatMan.secondMemberId) rightInfo = GameController.manager.combatMan.members[playerId];
            }
            StartCoroutine(startRoolingArrow());
            StartCoroutine(showRealTimeInfo());
            GetComponent<WholeCartoon>().CreateStartTween();
            // Later Show calls do nothing, so the coroutines and the start tween are never started
            // twice.
            isShowRealTime = true;
        }
    }

    public void Hide() {
        if (!isHide) {
            GetComponent<WholeCartoon>().CreateEndTween();
            isHide = true;
        }
    }

    void Start () {
	
	}
	
    IEnumerator startRoolingArrow() {
        while (true)
        {
            // The modulo wraps the index back to 0. An empty arrowArr throws on the integer
            // division by zero.
            arrowIndex = (arrowIndex + 1) % arrowArr.Length;
            for (int i = 0; i < arrowArr.Length; i++)
            {
                if (i == arrowIndex) arrowArr[i].sprite = actArrowSp;
                else arrowArr[i].sprite = inactArrowSp;
            }
            yield return new WaitForSeconds(arrowChangeTime);
        }
    }

    IEnumerator showRealTimeInfo()
    {
        while (true)
        {
            // If the opponent is not in peers, TryGetValue leaves its bike null and this frame
            // skips the update.
            if (leftInfo.id == GameController.manager.userInfo.id)
            {
                leftBike = BikeManager.manager.GetPlayer();
                BikeManager.manager.peers.TryGetValue(rightInfo.id, out rightBike);
            }
            else
            {
                rightBike = BikeManager.manager.GetPlayer();
                BikeManager.manager.peers.TryGetValue(leftInfo.id, out leftBike);
            }
            if (leftBike!=null&&rightBike!=null&& leftBike.recentRidingInfo!=null&&rightBike.recentRidingInfo!=null) {
                float deltaDis = 0;
                // The same projection as the data panel: the opponent's distance is moved forward
                // by the riding-time difference times its speed, giving the local rider's lead at
                // one moment.
                if (leftInfo.id == GameController.manager.userInfo.id) deltaDis = leftBike.recentRidingInfo.totalDistance - (rightBike.recentRidingInfo.totalDistance + (leftBike.recentRidingInfo.ridingtime - rightBike.recentRidingInfo.ridingtime) * rightBike.Speed);
                else deltaDis = rightBike.recentRidingInfo.totalDistance - (leftBike.recentRidingInfo.totalDistance + (rightBike.recentRidingInfo.ridingtime - leftBike.recentRidingInfo.ridingtime) * leftBike.Speed);
                // The rider with more raw distance gets the blue name slot, and a tie goes to the
                // right rider. The background sprites swap with the names, so the left rider keeps
                // blueBgSp and the right rider keeps redBgSp in either slot.
                if (leftBike.recentRidingInfo.totalDistance > rightBike.recentRidingInfo.totalDistance)
                {
                    blueNameText.text = leftInfo.nickname;
                    redNameText.text = rightInfo.nickname;
                    blueBg.sprite = blueBgSp;
                    redBg.sprite = redBgSp;
                }
                else
                {
                    blueNameText.text = rightInfo.nickname;
                    redNameText.text = leftInfo.nickname;
                    blueBg.sprite = redBgSp;
                    redBg.sprite = blueBgSp;
                }
                float half = leftBike.Tracker.route.totalDistance / 2;
                // Shown gap = half the left rider's route minus the absolute lead, clamped at 0.
                // Route 1000 m, lead 300 m: 500 - 300 = 200 m.
                distanceText.text = (half - Mathf.Abs(deltaDis) > 0 ? half - Mathf.Abs(deltaDis) : 0).ToString("0")+"m";
                // Spacing moves a deltaTime fraction toward a target on each frame. Past half a
                // lap the target is 114.4. Otherwise it is 25 + remaining/half × 89.4: lead 0
                // gives 114.4, and half 500 with lead 300 gives 25 + 200/500 × 89.4 ≈ 60.8.
                if (Mathf.Abs(deltaDis)>half)
                {
                    layout.spacing = Mathf.Lerp(layout.spacing, 114.4f, Time.deltaTime);
                }
                else
                {
                    layout.spacing = Mathf.Lerp(layout.spacing, 25f + (half - Mathf.Abs(deltaDis)) / half * 89.4f, Time.deltaTime);
                }
            }
            
            // Waiting for end of frame makes the loop run once per rendered frame.
            yield return new WaitForEndOfFrame();
        }
    }

}
