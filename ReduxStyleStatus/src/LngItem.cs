/*
 * Displays one language option with its sprite and translated name, and highlights itself each
 * frame when its index matches the current language index in the environment data. Clicking stores
 * the item in LoginWindowComponent.selectItem. SetContent sets the label, and Update sets it once
 * more on the first frame I18N reports a successful load.
 */
using ReduxStyleStatus;
using SYVOVIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LngItem : MonoBehaviour, IPointerClickHandler
{
    public Image img;
    public Text text;
    public Sprite[] spArr;

    public int curLng = 0;
    /// <summary>
    /// Makes the label refresh after I18N loading happen only once.
    /// </summary>
    private bool loadSuccess = false;
    private Color normalFontColor = Utils.Util.ColorFromString("#c8c8c8");
    private Color selectFontColor = Utils.Util.ColorFromString("#ffd843");
    private Color normalImgColor = Utils.Util.ColorFromString("#ffffff", 0.7f);
    private Color selectImgColor = Utils.Util.ColorFromString("#ffffff", 1f);

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (curLng == GameController.manager.envData.langIdx)
        {
            img.color = selectImgColor;
            text.color = selectFontColor;
        }
        else
        {
            img.color = normalImgColor;
            text.color = normalFontColor;
        }

        if (!loadSuccess && I18N.manager.loadSuccess)
        {
            text.text = I18N.manager.GetTransName(I18N.supportedLangOpt[curLng]);
            loadSuccess = true;
        }
    }

    public void SetContent(int langIdx)
    {
        curLng = langIdx;
        // Indices 0 and 2 share spArr[0], 1 uses spArr[1] and 3 uses spArr[2]; any other index
        // keeps the current sprite but still looks up its name.
        switch (langIdx)
        {
            case 0:
                img.sprite = spArr[0];
                break;

            case 1:
                img.sprite = spArr[1];
                break;

            case 2:
                img.sprite = spArr[0];
                break;

            case 3:
                img.sprite = spArr[2];
                break;

            default:
                break;
        }
        text.text = I18N.manager.GetTransName(I18N.supportedLangOpt[langIdx]);
    }

    public void OnPointerClick(PointerEventData data)
    {
        LoginWindowComponent.selectItem = this;
    }
}
