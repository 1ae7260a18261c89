/*
 * Styles the account field's background from the login status. While the account panel is popped,
 * it shows the focus sprite and color and hides the show-account button. Otherwise it shows the
 * normal sprite and color, and the button comes back. Start fetches the LoginReducer and watches
 * its current status, and Update skips all work while the inherited isDirty flag is false.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

namespace SYVOVIO
{
    public class AccountBgComponent : UIComponent
    {
        private LoginReducer reducer;

        public Color normalColor;
        public Color focusColor;

        public Sprite normalBg;
        public Sprite focusBg;
        public Button showAccountBtn;

        private Image bg;

        private void Start()
        {
            reducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
            WatchForStatus(reducer.GetCurrentStatus());
            bg = GetComponent<Image>();
        }

        // Update is called once per frame
        private void Update()
        {
            if (!isDirty)
            {
                return;
            }

            LoginStatus loginStatus = reducer.GetCurrentStatus();
            if (loginStatus.popAccountPanel)
            {
                bg.sprite = focusBg;
                bg.color = focusColor;
                // The active checks avoid calling SetActive when the button is already in the
                // wanted state.
                if (showAccountBtn.gameObject.activeInHierarchy)
                {
                    showAccountBtn.gameObject.SetActive(false);
                }
            }
            else
            {
                bg.sprite = normalBg;
                bg.color = normalColor;
                if (!showAccountBtn.gameObject.activeInHierarchy)
                {
                    showAccountBtn.gameObject.SetActive(true);
                }
            }
        }
    }
}
