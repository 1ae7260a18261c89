/*
 * Fills one ranking row with place, name and a record formatted by
 * UISceneGameCtrl.SecondToTimeString. For the top three places it swaps the place number for one
 * of three images.
 */
using UnityEngine;
using UnityEngine.UI;

public class RealMapRankItem : MonoBehaviour {

    public Text placeText;
    public Text nameText;
    public Text recordText;
    public Image first;
    public Image second;
    public Image third;

    public void setContent(int place, string nameStr, float record, bool isFirst)
    {
        placeText.text = place.ToString();
        nameText.text = nameStr;
        recordText.text = UISceneGameCtrl.SecondToTimeString(record);
        // Places 1, 2 and 3 each show only their own image and hide the number. Any other value,
        // including 0 or a negative place, hides all three images and shows the number text.
        switch (place)
        {
            case 1:
                first.gameObject.SetActive(true);
                second.gameObject.SetActive(false);
                third.gameObject.SetActive(false);
                placeText.gameObject.SetActive(false);
                break;

            case 2:
                first.gameObject.SetActive(false);
                second.gameObject.SetActive(true);
                third.gameObject.SetActive(false);
                placeText.gameObject.SetActive(false);
                break;

            case 3:
                first.gameObject.SetActive(false);
                second.gameObject.SetActive(false);
                third.gameObject.SetActive(true);
                placeText.gameObject.SetActive(false);
                break;

            default:
                first.gameObject.SetActive(false);
                second.gameObject.SetActive(false);
                third.gameObject.SetActive(false);
                placeText.gameObject.SetActive(true);
                break;
        }
    }

}
