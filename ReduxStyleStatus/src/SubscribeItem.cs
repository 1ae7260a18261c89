using IxroTia;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// One subscription offer card. SetContent stores the offer and fills the price texts, and Start
/// wires the pay button to PayManager. The button's lambda reads the subscribeInfo field when it is
/// clicked, so it always pays for whatever SetContent last stored.
/// </summary>
public class SubscribeItem : MonoBehaviour {
    public Button payBtn;
    public Text priceText;
    public Text unitPriceText;
    public DeleteLine originPriceText;
    public GameObject recommend;
    SubscribeInfo subscribeInfo;
    // Start is called before the first frame update
    void Start() {
        payBtn.onClick.AddListener(() => {
            // After payment succeeds, the user stops counting as new and the subscription UI
            // refreshes its time.
            PayManager.manager.PaySubscribeInfo(subscribeInfo, () => {
                GameController.manager.subscribeMan.isNewUser = false;
                GameController.manager.subscribeUI.UpdateSubscribeTime();
            });
        });
    }
    public void SetContent(SubscribeInfo subscribeInfo) {
        this.subscribeInfo = subscribeInfo;
        // If the discounted price differs from the original, for example 25 against 30, the card
        // shows 25 and a struck-through 30. If they are equal, the struck line is hidden and the
        // original price is shown.
        if (!Mathf.Approximately(subscribeInfo.discountPirce, subscribeInfo.originalPrice)) {
            priceText.text = subscribeInfo.discountPirce.ToString();
            originPriceText.gameObject.SetActiveFast(true);
            originPriceText.ShowText = string.Format(I18N.manager.GetText("GKC_859"), subscribeInfo.originalPrice);
        } else {
            originPriceText.gameObject.SetActiveFast(false);
            priceText.text = subscribeInfo.originalPrice.ToString();
        }
        Debug.Log(subscribeInfo.month + " ======= ");
        // Three cases: one month formats the template with an empty string, twelve months formats
        // it with 1 plus the year text and shows the badge, and any other count formats it with
        // the month number. recommend is only ever switched on here, never off.
        if (subscribeInfo.month == 1) {
            unitPriceText.text = string.Format(I18N.manager.GetText("GKC_856"), "") + I18N.manager.GetText("Month");
        } else {
            if (subscribeInfo.month == 12) {
                recommend.SetActive(true);
                unitPriceText.text = string.Format(I18N.manager.GetText("GKC_856"), 1) + I18N.manager.GetText("Year");
            } else {
                unitPriceText.text = string.Format(I18N.manager.GetText("GKC_856"), subscribeInfo.month) + I18N.manager.GetText("An") + I18N.manager.GetText("Month");
            }
        }
    }
}
