/*
 * Shows a localized hint text and icon for the current device-connection situation, chosen again
 * every frame. Update checks three cases in priority order: no device available (prompt 5 with the
 * animated second sprite), the device-search alert open (prompts 0–4 by the provider it is looking
 * for, with the still first sprite), or one channel serving both FEC and power (prompt 6). If none
 * applies, the prompt is cleared and the icon hidden. Start and every enable reload the prompt
 * strings from I18N.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;
using DeviceMgrPlugin;

public class DevicePrompt : MonoBehaviour
{
    public Image icon;
    private Animator iconAnim;

    public Sprite[] sps;
    public SelectDeviceAlert searchAlert;
    public Text text;

    /// <summary>
    /// -1 means no prompt is shown; 0–6 index both prompts and prompts_key, whose seven entries
    /// must stay in the same order.
    /// </summary>
    private int currentPrompt = -1;
    string[] prompts_key = new string[]{"ANTPrompt1","ANTPrompt2","ANTPrompt3","ANTPrompt4","ANTPrompt5","ANTPrompt6","ANTPrompt7"};
    string[] prompts = new string[7];

    // Use this for initialization
    void Start()
    {
        iconAnim = icon.GetComponent<Animator>();

        for (int i = 0;i < prompts.Length;i++) {
            prompts[i] = I18N.manager.GetText (prompts_key[i]);
        }
    }

    /// <summary>
    /// Re-reads the localized strings on every enable, not only once in Start.
    /// </summary>
    void OnEnable(){
        for (int i = 0;i < prompts.Length;i++) {
            prompts[i] = I18N.manager.GetText (prompts_key[i]);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A missing device outranks every other case, and the return skips the search-alert and
        // channel checks.
        if (!BLEBridge.deviceMan.DeviceAvailable) {
            if (currentPrompt != 5) {
                currentPrompt = 5;
                text.text = prompts[currentPrompt];
                icon.sprite = sps[1];
                if (!iconAnim.enabled) {
                    iconAnim.enabled = true;
                }
                icon.gameObject.SetActiveFast (true);
            }
            return;
        }

        if (searchAlert.gameObject.activeInHierarchy) {
            // A targetProvide outside the five cases below keeps index 0, so the FEC prompt is
            // shown.
            int index = 0;
            switch (searchAlert.targetProvide) {
            case ProvideStatus.ProvideFEC:
                index = 0;
                break;
            case ProvideStatus.ProvidePower:
                index = 1;
                break;
            case ProvideStatus.ProvideSpeed:
                index = 2;
                break;
            case ProvideStatus.ProvideHeart:
                index = 3;
                break;
            case ProvideStatus.ProvideCadence:
                index = 4;
                break;
            }

            // The UI is rewritten only when the chosen prompt changes, not on every frame.
            if (currentPrompt != index) {
                currentPrompt = index;
                text.text = prompts[currentPrompt];
                icon.sprite = sps[0];
                if (iconAnim.enabled) {
                    iconAnim.enabled = false;
                }
                icon.gameObject.SetActiveFast (true);
            }
        } else {
            DeviceWrapper fecChannel = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvideFEC);
            DeviceWrapper powerChannel = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvidePower);

            // Getting the same non-null wrapper for both lookups means one device supplies FEC and
            // power. This branch reapplies prompt 6 every frame without checking currentPrompt.
            if (fecChannel != null && fecChannel == powerChannel) {
                currentPrompt = 6;
                text.text = prompts[currentPrompt];
                icon.sprite = sps[0];
                if (iconAnim.enabled) {
                    iconAnim.enabled = false;
                }
                icon.gameObject.SetActiveFast (true);
            } else if (currentPrompt != -1) {
                currentPrompt = -1;
                text.text = string.Empty;
                icon.gameObject.SetActiveFast (false);
            }
        }
    }
}
