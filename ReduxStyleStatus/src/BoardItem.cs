using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the riders board in the old ride scene: the rider's name and the gap to the
/// focused rider, styled for the rider himself and for the holders of the three jerseys.
/// </summary>
public class BoardItem : MonoBehaviour
{
    public MBike bike;

    public Text nameText;
    public Text gapText;
    public GameObject selfBg;
    // sprint, climb and lap winners
    public GameObject[] winnerIcons = new GameObject[0];

    /// <summary>behind: this row comes after the focused rider's row.</summary>
    public void SetItem(bool behind, MBike focus)
    {
        if (bike == null)
            return;
        nameText.text = bike.userInfo.nickname;
        if (focus == null || bike == focus)
        {
            gapText.text = "";
            return;
        }
        float gap = Mathf.Abs(bike.AccumulateDistance - focus.AccumulateDistance);
        gapText.text = (behind ? "-" : "+") + gap.ToString("0") + "m";
    }

    public void SetStyle(bool isSelf, bool winner0, bool winner1, bool winner2)
    {
        selfBg.SetActive(isSelf);
        bool[] winners = { winner0, winner1, winner2 };
        for (int i = 0; i < winnerIcons.Length; i++)
        {
            winnerIcons[i].SetActive(winners[i]);
        }
    }
}
