/*
 * A clickable list entry for an ActiveInfo. It shows the title and shows a dot until a per-user
 * PlayerPrefs entry exists for the item. On click it sets itself as ActivityUI.selectedItem and
 * shows its outline.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class ActiveItem : MonoBehaviour, IPointerClickHandler {
    public Text nameText;
    public GameObject dotObj;
    public GameObject outLineObj;
    public ActiveInfo info;
    public void SetContent(ActiveInfo info) {
        // The key joins aid and the user id, so the dot is tracked per item and per user; "--"
        // stands for no stored value.
        if (PlayerPrefs.GetString("ActiveId" + info.aid + "_"+GameController.manager.userInfo.id, "--") != "--") {
            dotObj.SetActiveFast(false);
        }else {
            dotObj.SetActiveFast(true);
        }
        nameText.text = info.title;
        this.info = info;
    }

    public void SetSelectedStatus(bool s) {
        outLineObj.SetActiveFast(s);
        GetComponent<Image>().color = s ? Util.ColorFromString("#191E28FF") : Util.ColorFromString("#2D3344FF");
    }

    public void OnPointerClick(PointerEventData eventData) {
        ClickSelf();
    }

    public void ClickSelf() {
        ActivityUI.selectedItem = this;
        outLineObj.gameObject.SetActive(true);
    }
}
