/*
 * Singleton that starts purchases. Awake keeps the first instance alive across scene loads, and
 * each pay method stores its success callback in one shared field. Each pay method then opens
 * CashBuyUI with a CashBuyBean that describes either a subscription or a stamp. Because only one
 * callback is held, a second call replaces the first call's callback.
 */
using System;
using IxroTia;
using UnityEngine;
using Utils;

public class PayManager : MonoBehaviour {
    public static PayManager manager;
    Util.NoneParamFunction paySucCallback;

    private void Awake() {
        // Any later copy, for example one created when a scene that contains this object reloads,
        // destroys its own GameObject. The first instance stays.
        if (manager == null) {
            manager = this;
            GameObject.DontDestroyOnLoad(gameObject);
        } else {
            if (manager != this) {
                Destroy(gameObject);
            }
        }
    }
    /// <summary>
    /// The shown price is the discounted one. The name is the localized template filled with the
    /// month count.
    /// </summary>
    public void PaySubscribeInfo(SubscribeInfo info, Util.NoneParamFunction _paySucCallback = null) {
        paySucCallback = _paySucCallback;
        IndexPageCtrl.Instance.CashBuyUI.gameObject.SetActiveFast(true);
        IndexPageCtrl.Instance.CashBuyUI.setContent(new CashBuyBean() 
        {
            cashBuyType = CashBuyType.Subscribe,
            name = string.Format(I18N.manager.GetText("BLS_990"), info.month),
            price = info.discountPirce.ToString(),
            buyId= info.goodId
        });

    }
    public void PayStamp(StampInfo info, Util.NoneParamFunction _paySucCallback = null) {
        paySucCallback = _paySucCallback;
        IndexPageCtrl.Instance.CashBuyUI.gameObject.SetActiveFast(true);
        IndexPageCtrl.Instance.CashBuyUI.setContent(new CashBuyBean()
        {
            cashBuyType = CashBuyType.Stamp,
            name = info.name,
            price = info.discount.ToString(),
            buyId = info.goodId
        });
    }
}
