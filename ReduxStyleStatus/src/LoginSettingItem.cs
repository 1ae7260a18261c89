/*
 * Acts as one selectable option row: it shows a text, tints its background for the active state
 * and passes clicks to the owning LoginSetting.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;
public class LoginSettingItem:MonoBehaviour,IPointerClickHandler
{
	public Text contentText;
	public Image bgImg;

	private string content;
	public bool isActive=false;
	public int index;
	public LoginSetting loginSetting;
	private UnityEngine.Color  selectColor=Util.ColorFromString("#FFFFFF1A");
	private UnityEngine.Color normalColor=Util.ColorFromString("#FFFFFF00");

	public string Content
	{
		get{
			return contentText.text;
		}
	}
	public void setContent(string _content)
	{
		content = _content;
		contentText.text = content;

	}
	public void setStatus(bool _active)
	{
		isActive = _active;
		bgImg.color = _active ? selectColor : normalColor;
	}

	public void OnPointerClick(PointerEventData data)
	{
		// index names the option group in onSelectItem, which then sets this item's active status.
		loginSetting.onSelectItem (this, index);
	}
}
