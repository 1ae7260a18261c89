/*
 * Represents one saved account in the login list. Clicking it selects the account's username
 * through the shared LoginReducer. Hovering shows a close button whose handler removes the
 * account. setAccountInfo must supply the account before any click reaches the reducer.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AccountItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Text accountText;
    public Button closeButton;

    public AccountInfo accountInfo;
    private LoginReducer reducer;

    private void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
    }

    public void deleteButtonOnClick()
    {
        reducer.RemoveAccout(accountInfo.username);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        closeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the close button on disable, because no pointer-exit event arrives then and a
    /// re-enabled item would otherwise still show it.
    /// </summary>
    private void OnDisable()
    {
        OnPointerExit(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        closeButton.gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        reducer.SelectAccount(accountInfo.username);
    }

    public void setAccountInfo(AccountInfo info)
    {
        accountInfo = info;
        accountText.text = info.username;
    }
}
