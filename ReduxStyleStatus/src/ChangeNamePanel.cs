/*
 * Lets the user choose a nickname. The input field keeps a trimmed copy of the text. The confirm
 * button checks that the name is not empty, contains no forbidden characters and has a valid
 * length, then posts {"name": ...} as UTF-8 JSON. On success it updates the user info and
 * PlayerPrefs, returns to the index page and clears changeNameFlag. Codes 409 and 422 show
 * different alerts.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using SmartHTTP;
using Utils;
using ReduxStyleStatus;
using System.Text;

public class ChangeNamePanel : MonoBehaviour
{
	public Text welComeText;
	public Button confirmBtn;
	public InputField nameText;
	/// <summary>
	/// Null until the first edit; the IsNullOrEmpty check covers both null and a name trimmed to
	/// nothing.
	/// </summary>
	private string nickName;

	void Start()
	{
		welComeText.text = string.Format(I18N.manager.GetText("BLS_838"), GameController.manager.userInfo.nickname);
		confirmBtn.onClick.AddListener(() =>
			{
				if(string.IsNullOrEmpty(nickName))
				{
					GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_57"), 3f);
					return;
				}

				if(!CheckNameChar())
				{
					return;
				}

				if(!CheckNameLength())
				{
					return;
				}

				// The loading overlay is hidden again in both the success callback and the error
				// callback.
				GameController.manager.loadingUI.ShowWithText("", 0);
				StringBuilder sb = new StringBuilder();
				JsonWriter writer = new JsonWriter(sb);
				writer.WriteObjectStart();
				writer.WritePropertyName("name");
				writer.Write(nickName);
				writer.WriteObjectEnd();
				var info = Encoding.UTF8.GetBytes(sb.ToString());
				StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl+ "/api/v2/match/user/nickname", GameController.manager.serverToken,
					info, (LitJson.JsonData dt) => 
					{
						Debug.Log(dt.ToJson());
						GameController.manager.userInfo.nickname = nickName;
						PlayerPrefs.SetString("nickname", nickName);
						GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);

						GameController.manager.loadingUI.Hide();
						GameController.manager.changeNameFlag = false;
					},
					(long code) => 
					{
						// Error codes other than 409 and 422 only hide the loading overlay, with
						// no message.
						if(code == 409)
						{
							GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_236"));
						}
						else if(code == 422)
						{
							GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_237"));
						}
						GameController.manager.loadingUI.Hide();
					}));
			});
		nameText.onValueChanged.AddListener((string value) =>
			{
				nickName = value;
				// Trimming here means a name of only spaces fails the empty check.
				nickName = nickName.Trim();
			});
	}

	/// <summary>
	/// Compares every character against every entry of nameLimitList and warns at the first match.
	/// </summary>
	bool CheckNameChar()
	{
		for(int i = 0; i < nickName.Length; i++)
		{
			for(int j = 0; j < GameController.manager.nameLimitList.Count; j++)
			{
				if(nickName[i] == GameController.manager.nameLimitList[j])
				{
					GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_234"), 3f);
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The too-long case is checked before the too-short case, and each case has its own warning.
	/// </summary>
	bool CheckNameLength()
	{
		if(Util.JudgeString(nickName, Util.minNameLength, Util.maxNameLength) == LengthState.tooLong)
		{
			GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_235"), 3f);
			return false;
		}
		if(Util.JudgeString(nickName, Util.minNameLength, Util.maxNameLength) == LengthState.tooShort)
		{
			GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_379"), 3f);
			return false;
		}

		return true;
	}
}
