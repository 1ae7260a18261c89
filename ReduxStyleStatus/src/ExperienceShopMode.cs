using UnityEngine;

/// <summary>
/// Experience-shop account state. A shop user ("shop" of the login data) can switch the home
/// screen between personal mode and shop mode; the choice is kept per user id in PlayerPrefs
/// ("ShopMode" + id), where IndexPageCtrl reads it back.
/// </summary>
public class ExperienceShopMode
{
    public bool isShop;
    // unix time the shop account expires
    public long expiredAt;

    // from /api/v2/match/shop/home
    public long sid;
    public string name;
    public string createUrl;

    private bool shopMode;

    public bool isShopMode
    {
        get { return shopMode; }
        set
        {
            shopMode = value;
            if (GameController.manager != null && GameController.manager.userInfo != null)
            {
                PlayerPrefs.SetInt("ShopMode" + GameController.manager.userInfo.id, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }
}
