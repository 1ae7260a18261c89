/*
 * Animates a tag image carrying a name and a detail text. SetContent fills the texts, puts the
 * image at x 0 and starts two coroutines. One measures the name's width to build the slide-in
 * offset, and the other destroys the object after 10 seconds. translate and fadeout then switch
 * Update to moving the image by an offset scaled by tanslateRate or fadeRate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Utils;

public class SlideTagCanvas : MonoBehaviour
{
    public List<Sprite> spList;
    public Image tagImage;

    public Text nameText;
    public Text detailText;

    public float tanslateRate;
    public float fadeRate;


    
    private bool StartFadeIn = false;
    private bool StartFadeOut = false;
    private Vector3 deltaInPosition = Vector3.zero;
    private Vector3 deltaOutPosition = Vector3.zero;
    public Vector3 originInPosition = Vector3.zero;
    public Vector3 originOutPosition = Vector3.zero;
    public float spacing = 2f;
    private Vector3 fadeoutPosition = Vector3.zero;
    // Use this for initialization
    void Start()
    {
    }
    public void SetContent(int tagIndex, string name, string detail)
    {
        originInPosition = new Vector3(0.0f, tagImage.transform.localPosition.y, tagImage.transform.localPosition.z);
        tagImage.transform.localPosition = originInPosition;
        gameObject.SetActiveFast(true);
        nameText.text = name;
        detailText.text = detail;
        fadeoutPosition = new Vector3(-319, tagImage.transform.localPosition.y, tagImage.transform.localPosition.z);

        // Clearing both flags keeps Update from moving the image until translate or fadeout is
        // called.
        StartFadeIn = false;
        StartFadeOut = false;
        StartCoroutine("calTextWidth");
        StartCoroutine("QuitDelay");
    }

    // Update is called once per frame
    void Update()
    {
        if (StartFadeIn)
        {
            // With tanslateRate 0 the image stays at originInPosition; with 1 it sits at the full
            // slide-in offset.
            tagImage.transform.localPosition = originInPosition + deltaInPosition * tanslateRate;
        }
        if (StartFadeOut)
        {
            tagImage.transform.localPosition = originOutPosition + deltaOutPosition * fadeRate;
        }
    }

    IEnumerator QuitDelay()
    {
        yield return new WaitForSeconds(10f);
        Destroy(gameObject);
    }

    IEnumerator calTextWidth()
    {
        // Waiting for the end of the frame lets the Text lay out the new name, so preferredWidth
        // is current.
        yield return new WaitForEndOfFrame();
        float nameTextWidth = nameText.preferredWidth;
        // For a name 100 wide, an image 60 wide and spacing 2, the offset is -82 on x.
        deltaInPosition = new Vector3(-0.5f * nameTextWidth - 0.5f * tagImage.GetComponent<RectTransform>().sizeDelta.x - spacing, 0, 0);
    }

    public void translate()
    {
        StartFadeIn = true;
    }
    public void fadeout()
    {
        originOutPosition = tagImage.transform.localPosition;
        fadeoutPosition = new Vector3(tagImage.transform.localPosition.x - 319, tagImage.transform.localPosition.y, tagImage.transform.localPosition.z);
        // Fade-out moves 319 to the left from the image's current position, and clearing
        // StartFadeIn stops the slide-in from overwriting it.
        deltaOutPosition = fadeoutPosition - tagImage.transform.localPosition;
        StartFadeOut = true;
        StartFadeIn = false;
    }
}
