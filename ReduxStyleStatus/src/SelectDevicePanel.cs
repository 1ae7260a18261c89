/*
 * Closes the device-selection panel from either its back button or Esc, and hands keyboard
 * shortcuts to whichever screen comes back. When enabled, it claims ShortcutKeyCenter and then
 * rebinds both buttons two frames later. Closing first defers to an open device controller's own
 * back button. Otherwise, under UIGroup it hides this panel and gives shortcuts to the pause tabs,
 * or with no UIGroup it asks HomePageReducer to hide the panel and gives shortcuts to the first
 * active home page.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using SYVOVIO;
using Utils;
using ANT_NET;
using LitJson;
using SmartHTTP;

public class SelectDevicePanel : MonoBehaviour,IShortcutHandler
{
    public Button backBtn;
    public Button escBtn;
    public SYVOVIO.DeviceController deviceCtrl;
    public SettingDevice setting;
    public HomePageControlComponent homeCtrl;



    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
        StartCoroutine(ReBindButtonOnClick());
    }

    /// <summary>
    /// Waits two frames, then drops any earlier listeners, so repeated enables do not stack
    /// handlers.
    /// </summary>
    IEnumerator<WaitForEndOfFrame> ReBindButtonOnClick()
    {
        yield return null;
        yield return null;
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(delegate()
        {
            if (deviceCtrl.gameObject.activeSelf)
            {
                deviceCtrl.backButton.onClick.Invoke();
            }
            else if (UIGroup.instance != null)
            {
                gameObject.SetActive(false);
                ShortcutKeyCenter.center.currentInterface = UIGroup.instance.uiCrtl.pauseTabs.GetComponent<IShortcutHandler>();
            }
            else
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().HideSelectDevice();
                // Shortcuts go to the first page in homeCtrl.pages that is active. If none is
                // active, the current handler is left as it was.
                for (int i = 0; i < homeCtrl.pages.Length; i++)
                {
                    if (homeCtrl.pages[i].activeSelf)
                    {
                        ShortcutKeyCenter.center.currentInterface = homeCtrl.pages[i].GetComponent<IShortcutHandler>();
                        break;
                    }
                }
            }
        });

        escBtn.onClick.RemoveAllListeners();
        escBtn.onClick.AddListener(delegate()
        {
            // Esc differs from back only in closing setting.ercodeGo first when it is showing.
            if (setting.ercodeGo.activeSelf)
            {
                setting.ercodeGo.gameObject.SetActive(false);
            }
            else if (deviceCtrl.gameObject.activeSelf)
            {
                deviceCtrl.backButton.onClick.Invoke();
            }
            else if (UIGroup.instance != null)
            {
                gameObject.SetActive(false);
                ShortcutKeyCenter.center.currentInterface = UIGroup.instance.uiCrtl.pauseTabs.GetComponent<IShortcutHandler>();
            }
            else
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>().HideSelectDevice();
                for (int i = 0; i < homeCtrl.pages.Length; i++)
                {
                    if (homeCtrl.pages[i].activeSelf)
                    {
                        ShortcutKeyCenter.center.currentInterface = homeCtrl.pages[i].GetComponent<IShortcutHandler>();
                        break;
                    }
                }

            }
        });
    }

    /// <summary>
    /// Esc is routed to escBtn, and the other shortcut keys do nothing on this panel.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        escBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {
    }

    void IShortcutHandler.EnterKeyOnClick()
    {
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }

}
