/*
 * Drives the in-ride button bar. Start wires the handlers for the rank panel, the view reset, and
 * the AI riding and microphone toggles, and hides the buttons that the current match type and role
 * don't allow. Update refreshes the rank list only while its panel is visible. It also shows the
 * back-to-self button whenever the camera follows another rider. Each toggle's feedback image has
 * its own coroutine that hides it after two real-time seconds, and a new click restarts that
 * timer. Rank rows are children of rankParentTrans that get reused in order whenever the rank data
 * is marked dirty.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Fit;
using Utils;

public class AllButtonUI : MonoBehaviour
{
    public Button openResultBtn;
    public Button backToSelfBtn;
    public Button mcBtn;
    public Button aiBtn;

    public Button mcNearByBtn;

    public GameObject rankBgObj;
    public Transform rankParentTrans;
    public EventRankItem rankItem;
    public Button rankCloseBtn;
    
    public Text resultNameText;
    
    public Image aiRidingImg;
    public Image microphoneImg;
    
    public Sprite[] aiRidingSprite;
    public Sprite[] micSprite;

    private Coroutine aiRidingCor;
    private Coroutine microCor;

    public GameObject microphoneObjUI;


    void Start()
    {
        // Shows the panel first, then asks the server for the event rank. The rows are refreshed
        // later by Update, once matchRankMan.rankInfo is marked dirty.
        openResultBtn.onClick.AddListener(() =>
        {
            ShowRankObj();
            NetworkController.manager.FetchEventRank();
        });

        // Hidden at start. It comes back only when the rank panel is closed, so ShowRankObj and
        // the close handler swap these two objects.
        openResultBtn.gameObject.SetActive(false);

        rankCloseBtn.onClick.AddListener(() =>
        {
            rankBgObj.SetActive(false);
            openResultBtn.gameObject.SetActive(true);
        });

        backToSelfBtn.onClick.AddListener(() =>
        {
            BikeManager.manager.SwitchPlayerView(BikeManager.manager.GetPlayer());
        });

        aiBtn.onClick.AddListener(() =>
        {
            // The flag is flipped before the label and sprite are chosen, so both show the new
            // state. Index 0 of aiRidingSprite stands for AI riding on and index 1 for off.
            GameController.manager.aiRiding = !GameController.manager.aiRiding; 
            aiRidingImg.gameObject.SetActive(true);
            aiRidingImg.GetComponentInChildren<Text>().text = GameController.manager.aiRiding? I18N.manager.GetText("BLS_230") : I18N.manager.GetText("BLS_231");
            aiBtn.GetComponent<Image>().sprite = GameController.manager.aiRiding ?  aiRidingSprite[0] : aiRidingSprite[1];
            
            // The pending hide is stopped before a new one starts. Without this, the first click's
            // timer would hide the image two seconds after that first click, even if the user
            // clicked again since.
            if(aiRidingCor != null) StopCoroutine(aiRidingCor);
            aiRidingCor = StartCoroutine(HideRightImge(aiRidingImg));
        });

        mcBtn.onClick.AddListener(() =>
        {
            microphoneImg.gameObject.SetActive(true);
            // Asks for the opposite of the current micOpen. The label and sprite then read micOpen
            // back after the call, so they show whatever state the voice manager ended up in.
            GameController.manager.voiceMan.MicOperation(!GameController.manager.voiceMan.micOpen);
            microphoneImg.GetComponentInChildren<Text>().text = GameController.manager.voiceMan.micOpen?
                I18N.manager.GetText("BLS_228"):I18N.manager.GetText("BLS_229");
            mcBtn.GetComponent<Image>().sprite = GameController.manager.voiceMan.micOpen ? micSprite[0] : micSprite[1];
            
            if(microCor != null) StopCoroutine(microCor);
            microCor = StartCoroutine(HideRightImge(microphoneImg));
        });


        // The nearby-mic button is shown only to a coach or a narrator.
        mcNearByBtn.gameObject.SetActive(GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater);
        mcNearByBtn.onClick.AddListener(() => { microphoneObjUI.SetActiveFast(true); });

        if (GameController.manager.eventManager.selectedInfo != null)
        {
            resultNameText.text = GameController.manager.eventManager.selectedInfo.name;
        }

        // In a team workout, only a coach or narrator keeps the mic and AI buttons. Every other
        // match type hides both.
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            if (!GameController.manager.eventManager.IsCoach && !GameController.manager.eventManager.IsNarrater)
            {
                mcBtn.gameObject.SetActiveFast(false);
                aiBtn.gameObject.SetActiveFast(false);
            }
        }
        else
        {
            mcBtn.gameObject.SetActiveFast(false);
            aiBtn.gameObject.SetActiveFast(false);
        }
    }


    void Update()
    {
        // activeInHierarchy is also false when an ancestor is inactive, so the list isn't
        // refreshed while any parent of the panel is hidden.
        if (rankBgObj.activeInHierarchy)
        {
            UpdateRankItem();
        }

        // Checked every frame, so the button follows focus changes made anywhere else.
        backToSelfBtn.gameObject.SetActive(BikeManager.manager.GetFocusPlayer() !=
                                           BikeManager.manager.GetPlayer());
    }

    /// <summary>
    /// Rebuilds the rows only when rankInfo is dirty, and clears the flag first so each change is
    /// applied once. Rows from items come first and limitItems continue after them with ranks
    /// counting on, e.g. 3 items and 2 limitItems give ranks 1 to 5. Existing children are reused
    /// by index, and new ones are instantiated past the end.
    /// </summary>
    private void UpdateRankItem()
    {
        MatchRankAllInfo ar = GameController.manager.matchRankMan.rankInfo;
        if (ar != null && ar.isDirty)
        {
            ar.isDirty = false;
            EventRankItem[] arr = rankParentTrans.GetComponentsInChildren<EventRankItem>();

            var node = ar.items.First;
            int i = 0;
            while (node != null)
            {
                if (i >= arr.Length)
                {
                    EventRankItem obj = Instantiate(rankItem);
                    obj.SetContent(node.Value, i + 1);
                    obj.transform.SetParent(rankParentTrans, false);
                }
                else
                {
                    arr[i].SetContent(node.Value, i + 1);
                }
                i++;
                node = node.Next;
            }

            node = ar.limitItems.First;
            while (node != null)
            {
                if (i >= arr.Length)
                {
                    EventRankItem obj = Instantiate(rankItem);
                    obj.SetContent(node.Value, i + 1);
                    obj.transform.SetParent(rankParentTrans, false);
                }
                else
                {
                    arr[i].SetContent(node.Value, i + 1);
                }
                i++;
                node = node.Next;
            }

            // i now counts the rows filled, e.g. 5 in the example above, and is handed to
            // Util.DeleteChildren with the parent.
            Util.DeleteChildren(rankParentTrans, i);
        }
    }

    /// <summary>
    /// Waits in realtime, so the image still hides after two seconds when Time.timeScale is changed
    /// or zero.
    /// </summary>
    IEnumerator HideRightImge(Image img)
    {
        yield return new WaitForSecondsRealtime(2);
        
        img.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Public, so callers other than openResultBtn's handler can open the panel. The open button
    /// stays hidden while the panel is up.
    /// </summary>
    public void ShowRankObj()
    {
        rankBgObj.SetActive(true);
        openResultBtn.gameObject.SetActive(false);
    }
}
