/*
 * Shows a competition's introduction image in a scroll view, plus a register button that passes
 * the stored competition to the registration panel.
 */
using UnityEngine.UI;
using UnityEngine;
using Utils;

public class IntroducePanel : MonoBehaviour
{
    public Button registBtn;
    public Button backBtn;
    public Image pageImg;
    public CompetionInfo info;
    public ScrollRect scrollRect;
    void Start()
    {
        registBtn.onClick.AddListener(() =>
        {
            CompetitionBasicUI.Instance.registPanel.SetContent(info);
        });
        backBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void ShowContent(CompetionInfo info)
    {

        // Register is hidden when state is 3 or when the competition's tags already include
        // "enrolled".
        registBtn.gameObject.SetActiveFast(info.state != 3 && !info.tags.Contains("enrolled"));
        gameObject.SetActive(true);
        try
        {
            Texture2D sp = (Texture2D)GameController.manager.compMan.GetResource(info.symbol).detailSp;
            pageImg.sprite = Sprite.Create(sp, new Rect(0, 0, sp.width, sp.height), Vector2.zero);
            Vector2 size = pageImg.GetComponent<RectTransform>().sizeDelta;
            // Sets the height to keep the image's aspect ratio at the current width. For example,
            // a 1000×3000 image in a rect 500 wide gets a height of 1500.
            size.y = (pageImg.rectTransform.rect.width / sp.width) * sp.height;
            pageImg.GetComponent<RectTransform>().sizeDelta = size;
        }
        catch { }

        // Stored even when the image setup fails, so the register button always uses the
        // competition shown last.
        this.info = info;
    }

    public void OnEnable()
    {
        // Scrolls back to the top each time the panel is enabled.
        scrollRect.verticalNormalizedPosition = 1;
    }
}
