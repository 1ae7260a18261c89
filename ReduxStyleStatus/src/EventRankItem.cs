/*
 * Fills one row of an event ranking from a MatchRankInfo. The row is highlighted when it belongs
 * to the current user. It then shows either the finish statistics or placeholders, depending on
 * whether a time was recorded. When the rider's profile is not cached in GameController.manager, a
 * coroutine polls once per second, requesting the profile until it arrives, and then replaces the
 * displayed name with the nickname. Reusing the row for another entry first stops any earlier
 * polling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class EventRankItem : MonoBehaviour {
	public Image rankImg;
	public Image bgImg;
	public Text nameText;
	public Text levelText;
	public Text timeText;
	public Text wkgText;
	public Text weightText;
	public Text heartText;
	public Text deviceText;
	public Text  exceptionText;
	MatchRankInfo info;
	Coroutine userInfoRoutine;

	public void SetContent(MatchRankInfo _info, int rank) {
		info = _info;

		// The current user's row gets a light background with dark text, and other rows get a dark
		// background with light or grey text. Neither branch recolors deviceText or exceptionText.
		if (info.id == GameController.manager.userInfo.id)
		{
			bgImg.color = Util.ColorFromString ("#FFD836");
			nameText.color = Util.ColorFromString ("#222222");
			timeText.color = Util.ColorFromString ("#222222");
			levelText.color = Util.ColorFromString ("#222222");
			wkgText.color = Util.ColorFromString ("#222222");
			weightText.color = Util.ColorFromString ("#222222");
			heartText.color = Util.ColorFromString ("#222222");

		}
        else
        {
            
            bgImg.color = Util.ColorFromString("#2D3344");
            nameText.color = Util.ColorFromString("#E4E6F5");
            timeText.color = Util.ColorFromString("#ABAEB8");
            levelText.color = Util.ColorFromString("#E4E6F5");
            wkgText.color = Util.ColorFromString("#ABAEB8");
            weightText.color = Util.ColorFromString("#ABAEB8");
            heartText.color = Util.ColorFromString("#ABAEB8");

        }

			levelText.text = Util.GetPartRiderLevel(info.ability);
			nameText.text = info.name;
		sync_messages.UserInfo userInfo;
        // A recycled row may still be polling for the previous rider. Without this stop, that
        // coroutine could later overwrite nameText with the wrong nickname.
        if (userInfoRoutine != null) {
            StopCoroutine(userInfoRoutine);
            userInfoRoutine = null;
        }
        // When the profile is already cached, the name stays as info.name, and the fetched
        // userInfo is not used here.
        if (!GameController.manager.TryGetUser(info.id, out userInfo)) {
            userInfoRoutine = StartCoroutine(GetUserInfo(info.id));
        }
		// A positive secs means a finish time exists. In that case the rank badge shows only when
		// limit is 0, and otherwise the exception label replaces it.
		if (info.secs > 0) {
            rankImg.GetComponentInChildren<Text>(true).text = rank.ToString ();
            rankImg.gameObject.SetActive(info.limit == 0);
            exceptionText.gameObject.SetActive(info.limit != 0);
            exceptionText.text = I18N.manager.GetText("BLS_292");
            timeText.text = Util.SecondToStirngWithFormat(info.secs, "h:m:s:c");
            wkgText.text = info.WKG.ToString("0.0") + Util.GetUnit("W/kg");
            heartText.text = info.heartrate > 0 ? info.heartrate.ToString() + Util.GetUnit("bpm") : "--";
            // Weight is derived as NP divided by W/kg, using the unrounded WKG. For example, NP
            // 210 and WKG 3.0 give 70, which is shown as "70".
            weightText.text = ((float)info.NP / info.WKG).ToString("0") + Util.GetUnit(I18N.manager.GetText("BLS_27"));
            deviceText.text = GetDeviceType(info.device);
            rankImg.gameObject.SetActiveFast(info.limit == 0);
        } else {
            rankImg.gameObject.SetActive(false);
            rankImg.GetComponentInChildren<Text>(true).text = "--";
            exceptionText.gameObject.SetActive(true);
            exceptionText.text = I18N.manager.GetText("BLS_293");
            timeText.text = "--";
            wkgText.text = "--";
            heartText.text = "--";
            weightText.text = "--";
            deviceText.text = I18N.manager.GetText("BLS_294");
		}
	}

    /// <summary>
    /// Waits in real time, so time scaling does not slow polling. It re-sends the profile request
    /// on every miss and ends only once the cache holds the id.
    /// </summary>
    IEnumerator GetUserInfo(uint id) {
        while (true) {
            yield return new WaitForSecondsRealtime(1f);
            sync_messages.UserInfo msg = null;
            if (GameController.manager.TryGetUser(id, out msg)) {
                nameText.text = msg.nickname;
                break;
            } else {
                NetworkController.manager.RequestUserProfile(new List<uint>() { id });
            }
        }
    }

    /// <summary>
    /// Codes 1, 2, 3 and 6 get their own localized labels. Any other code falls back to the same
    /// label used for rows without a time.
    /// </summary>
    string GetDeviceType(uint type) {
        string result = I18N.manager.GetText("BLS_294");
        switch (type) {
            case 1:
                result = I18N.manager.GetText("BLS_730");
                break;
            case 2:
                result = I18N.manager.GetText("PowerDeviceDropDown");
                break;
            case 3:
                result = I18N.manager.GetText("SpeedDeviceDropDown");
                break;
            case 6:
                result = I18N.manager.GetText("BLS_139");
                break;

            default:
                break;
        }
        return result;
    }
}
