/*
 * Carousel of the visible ActivityButtons, with one ActivitySelectButton indicator each, that
 * advances by itself every five seconds. Init shows the events flagged in showActivitys and
 * retries on dirty frames until at least one is shown. logicIndex is the event meant to be in view
 * and startIndex the event at sibling 0. Scroll eases the ScrollRect toward that event; on
 * reaching the last child it moves that child to the front, so the loop continues without
 * rewinding.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ActivityScroll : UIComponent
{

    private int maxIndex;
    private int startIndex;
    private int logicIndex;
    private bool scrolling;
    private ScrollRect sc;
    public ActivitySelectButton[] btns;

    public float smooth = 2f;
    private ReduxStyleStatus.HomePageReducer reducer;
    /// <summary>
    /// Seconds left before the next automatic advance; any index change resets it to five.
    /// </summary>
    private float time = 5f;
    private bool hasInitAct = false;

    /// <summary>
    /// Position of the current event among the children: with maxIndex 2 and startIndex 2,
    /// logicIndex 0 gives (0-2+3)%3 = 1.
    /// </summary>
    private int indexInTransform
    {
        get
        {
            return (logicIndex - startIndex + maxIndex + 1) % (maxIndex + 1);
        }
    }

    private void IncreaseLogicIndex()
    {
        logicIndex++;
        logicIndex = logicIndex % (maxIndex + 1);
        scrolling = true;

        foreach (var i in btns)
        {
            i.SetContent(logicIndex);
        }

        this.time = 5f;
    }

    /// <summary>
    /// Jumps to a clicked indicator; the modulo keeps an index beyond the last event inside range.
    /// </summary>
    public void ChangeLogicIndex(int i)
    {
        logicIndex = i;
        Debug.Log("Logic Index 0: " + logicIndex);
        Debug.Log("maxIndex : " + maxIndex);
        logicIndex = logicIndex % (maxIndex + 1);
        scrolling = true;
        Debug.Log("Logic Index 1 : " + logicIndex);
        foreach (var j in btns)
        {
            j.SetContent(logicIndex);
        }
        this.time = 5f;
    }

    private void Start()
    {
        this.reducer = GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>();
        this.WatchForStatus(this.reducer.GetCurrentStatus());

    }

    private bool Init()
    {
        var localStatus = this.reducer.GetCurrentStatus();
        
        var activitys = this.transform.GetComponentsInChildren<ActivityButton>(true);

        this.btns = this.GetComponentsInChildren<ActivitySelectButton>(true);
        bool hasSome = false;
        int j = 0;
        // showActivitys[i] controls the i-th ActivityButton, counting inactive ones; indicators
        // are switched on in order, one per shown event.
        for (var i = 0; i < localStatus.showActivitys.Length; i++)
        {

            if (localStatus.showActivitys[i] == true)
            {
                activitys[i].gameObject.SetActiveFast(true);
                btns[j++].gameObject.SetActiveFast(true);
            } else
            {
                activitys[i].gameObject.SetActiveFast(false);
            }

            hasSome = hasSome || localStatus.showActivitys[i];
        }

        this.sc = GetComponent<ScrollRect>();
        // Counts only active buttons; the last index also divides the scroll target, so exactly
        // one visible event is handled apart in Scroll.
        this.maxIndex = this.GetComponentsInChildren<ActivityButton>().Length - 1;
        // Re-read with only the active indicators, so hidden ones get no listener.
        this.btns = GetComponentsInChildren<ActivitySelectButton>();

        foreach (var btn in btns)
        {
            btn.SetContent(logicIndex);
            btn.scroll = this;
            btn.RegisterListener();
        }

        return hasSome;
    }

    private void Update()
    {
        if (this.isDirty && !hasInitAct)
        {
            this.hasInitAct = this.Init();
        }

        if (!hasInitAct)
        {
            return;
        }

        // The countdown also runs during a scroll, so an advance can start before the previous one
        // settles.
        time -= Time.deltaTime;

        if (time <= 0)
        {
            IncreaseLogicIndex();
        }

        if (!scrolling)
        {
            return;
        }

        Scroll();
    }

    private void Scroll()
    {
        if (maxIndex == 0)
        {
            scrolling = false;
            return;
        }

        // Lerp only approaches the target, so within 0.001 the position snaps to it and scrolling
        // stops.
        if (Mathf.Abs(sc.horizontalNormalizedPosition - (float)indexInTransform / (float)maxIndex) < 0.001f)
        {
            sc.horizontalNormalizedPosition = (float)indexInTransform / (float)maxIndex;
            scrolling = false;

            // Example with maxIndex 2 and logicIndex 2: startIndex becomes 2 and that child moves
            // to sibling 0. indexInTransform then drops to 0, and the snap keeps the same event in
            // view.
            if (indexInTransform == maxIndex)
            {
                startIndex = logicIndex;
                this.GetComponentsInChildren<ActivityButton>()[maxIndex].transform.SetSiblingIndex(0);
                sc.horizontalNormalizedPosition = (float)indexInTransform / (float)maxIndex;
            }

        }
        else
        {
            // Each frame covers deltaTime*smooth of the remaining gap, about 3% at 60 fps with
            // smooth 2.
            sc.horizontalNormalizedPosition = Mathf.Lerp(sc.horizontalNormalizedPosition, (float)indexInTransform / (float)maxIndex, Time.deltaTime * smooth);
        }
    }
}
