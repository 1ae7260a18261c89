/*
 * Shows a rider-level panel that highlights the user's current ability tier among five ordered
 * steps. Awake registers the first instance in the static field, hides the panel with zero alpha
 * and deactivation, and keeps it across scene loads. Show turns it back on, maps the ability
 * string to a step index and colours every step against that index. The close button only
 * deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RiderLevelControl : MonoBehaviour
{
    public Button closeBtn;
    public GameObject[] LevelBgs;
    public Image[] Icon;
    public Image[] LineIcon;
    public Text[] levelText;

    public static RiderLevelControl instance = null;

    private Color yellowColor = Utils.Util.ColorFromString("#FFD843FF");
    private Color grayColor = Utils.Util.ColorFromString("#8D8E91FF");
    private Color whiteColor = Utils.Util.ColorFromString("#FFFFFFFF");

    void Awake()
    {
        // Only the first instance is stored, but later instances still hide themselves and persist
        // across loads.
        if (instance == null) instance = this;
        GetComponent<CanvasGroup>().alpha = 0f;
        gameObject.SetActive(false);
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<CanvasGroup>().alpha = 1f;
        // If the ability string is not recognised, level stays -1, so every step is grayed and
        // every LineIcon is hidden (i < -1 never holds).
        int level = -1;
        switch (GameController.manager.userInfo.ability)
        {
            case "junior":
                level = 0; break;
            case "normal":
                level = 1; break;
            case "pro2":
                level = 2; break;
            case "pro1":
                level = 3; break;
            case "pro":
                level = 4; break;
            default:
                Debug.LogError("Level Error");
                break;
        }

        // The loop length comes from LevelBgs, so Icon, LineIcon and levelText need at least as
        // many entries. For example, with level 2, steps 0 and 1 get gray connector lines, step 2
        // is highlighted, and steps 3 and 4 have their lines hidden.
        for (int i = 0; i < LevelBgs.Length; i++)
        {
            if (i != level)
            {
                LevelBgs[i].SetActiveFast(false);
                Icon[i].color = grayColor;
                levelText[i].color = grayColor;
                // Steps below the current tier keep a visible, grayed connector line, while steps
                // above it lose the line entirely.
                if (i < level)
                {
                    LineIcon[i].color = grayColor;
                }
                else
                {
                    LineIcon[i].gameObject.SetActiveFast(false);
                }
            }
            else
            {
                LevelBgs[i].SetActiveFast(true);
                Icon[i].color = yellowColor;
                levelText[i].color = whiteColor;
                LineIcon[i].color = yellowColor;
            }
        }
    }
}
