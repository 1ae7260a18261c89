/*
 * Gives a UI element a hover effect: while the pointer is over it, an outline image behind it
 * grows, gains a shadow and scales up. A light sprite sweeps diagonally across the outline, and
 * the element's color tweens to enterColor. Start reparents this element under backgroundImage,
 * loads the light from Resources and builds paused tweens that can be replayed. The pointer
 * handlers set isIn, which gates the sweep in Update, and play the tweens forward or backward.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class BackgroundEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    private Image frontground;
    private GameObject RollLight;
    public Color outlineColor = Color.red;
    public Color enterColor = Color.gray;
    public GameObject backgroundImage;
    private Shadow shadow;
    public float enterOutLineWidth = 8f;
    public float exitOutLineWidth;
    private float limitX;
    private float limitY;
    private float originX;
    private float originY;
    public float Speed = 10;
    public float lightWidth;
    public float lightHeight;
    private bool isIn;
    private Tween colorHoverTween;
    public float colorHoverTweenTime = 1;
    public AnimationCurve colorHoverTweenCurve;
    public bool showColorHoverTween = true;
    private Tween scaleHoverTween;
    public float scaleHoverParameter = 1.2f;
    public float scaleHoverTweenTime = 1;
    public AnimationCurve scaleHoverTweenCurve;
    public bool showScaleHoverTween = true;

    // Use this for initialization
    void Start()
    {
        frontground = gameObject.GetComponent<Image>();
        backgroundImage.GetComponent<Image>().color = outlineColor;
        backgroundImage.GetComponent<RectTransform>().sizeDelta = new Vector2(transform.GetComponent<RectTransform>().rect.size.x + exitOutLineWidth, transform.GetComponent<RectTransform>().rect.size.y + exitOutLineWidth);

        // The sweep bounds sit 10 units outside the outline's corners. For a 200 by 100 outline,
        // the light starts at (-110, 60) and resets once it passes x 110 and y -60.
        limitX = 0.5f*backgroundImage.transform.GetComponent<RectTransform>().rect.size.x + 10;
        limitY = -0.5f * backgroundImage.transform.GetComponent<RectTransform>().rect.size.y - 10;
        originX = -0.5f * backgroundImage.transform.GetComponent<RectTransform>().rect.size.x - 10;
        originY = 0.5f * backgroundImage.transform.GetComponent<RectTransform>().rect.size.y + 10;

        // The mask clips the light and this element to the outline image.
        backgroundImage.gameObject.AddComponent<Mask>();
        shadow = backgroundImage.gameObject.AddComponent<Shadow>();

        RollLight = (GameObject)Instantiate(Resources.Load("HomePage/RollLight"));
        RollLight.transform.SetParent(backgroundImage.transform);
        RollLight.transform.localPosition = new Vector3(originX, originY, 0);
        RollLight.transform.localScale = Vector3.one;
        // As the first sibling, the light draws beneath this element, which becomes the last child
        // when it is reparented below.
        RollLight.transform.SetAsFirstSibling();
		RollLight.GetComponent<RectTransform>().sizeDelta = new Vector2(lightWidth, lightHeight);

        // As a child of the outline, this element scales along with the outline's scale tween.
        transform.SetParent(backgroundImage.transform);

        colorHoverTween = DOTween.To(() => frontground.color, x => frontground.color = x, enterColor, colorHoverTweenTime);
        colorHoverTween.Pause();
        colorHoverTween.SetEase(colorHoverTweenCurve);
        // Keeping the tween alive lets OnPointerExit play it backwards after it has completed.
        colorHoverTween.SetAutoKill(false);

        scaleHoverTween = DOTween.To(() => backgroundImage.transform.localScale, x => backgroundImage.transform.localScale = x, new Vector3(scaleHoverParameter, scaleHoverParameter, 1), scaleHoverTweenTime);
        scaleHoverTween.Pause();
        scaleHoverTween.SetEase(scaleHoverTweenCurve);
        scaleHoverTween.SetAutoKill(false);
    }


    // Update is called once per frame
    void Update()
    {
        if (!isIn)
            return;
        // The light moves Speed units per frame. The reset needs both bounds passed: with Speed 10
        // and the 200 by 100 example, x passes 110 after 23 frames, by which point y is already at
        // -170.
        RollLight.transform.localPosition = new Vector3(RollLight.transform.localPosition.x + Speed, RollLight.transform.localPosition.y - Speed, 0);
        if (RollLight.transform.localPosition.x > limitX)
        {
            if (RollLight.transform.localPosition.y < limitY)
                RollLight.transform.localPosition = new Vector3(originX, originY, 0);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        isIn = true;
        // For a 200 by 100 element with enterOutLineWidth 8, the outline becomes 208 by 108.
        backgroundImage.GetComponent<RectTransform>().sizeDelta = new Vector2(transform.GetComponent<RectTransform>().rect.size.x + enterOutLineWidth, transform.GetComponent<RectTransform>().rect.size.y + enterOutLineWidth);

        shadow.enabled = true;
        if (showColorHoverTween)
            colorHoverTween.PlayForward();
        if (showScaleHoverTween)
            scaleHoverTween.PlayForward();
    }
    public void OnPointerExit(PointerEventData data)
    {
        isIn = false;
        // Returning the light to its start makes the next hover sweep from the corner again.
        RollLight.transform.localPosition = new Vector3(originX, originY, 0);

        backgroundImage.GetComponent<RectTransform>().sizeDelta = new Vector2(transform.GetComponent<RectTransform>().rect.size.x + exitOutLineWidth, transform.GetComponent<RectTransform>().rect.size.y + exitOutLineWidth);

        shadow.enabled = false;

        if (showColorHoverTween)
            colorHoverTween.PlayBackwards();
        if (showScaleHoverTween)
            scaleHoverTween.PlayBackwards();
    }
}
