/*
 * Clicking the login background closes both the account chooser and the language panel by sending
 * false for each to the LoginReducer.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.EventSystems;

public class LoginBgOnClick : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        LoginReducer loginReduder = GameStatusManager.Inst().GetReducer<LoginReducer>();
        loginReduder.ChangeAccountChoosePanelStatus(false);
        loginReduder.ChangeLngPanelStatus(false);
    }
}
