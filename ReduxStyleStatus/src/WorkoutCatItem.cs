/*
 * Renders one course card in the category list and, when clicked, loads that course's details and
 * switches the shared workout state to the detail page. SetContent must run before any click,
 * because the click handler reads the course stored there. The thumbnail sprite is downloaded once
 * and cached on the PreWorkout, so later cards built from the same object reuse it. After the
 * detail response is parsed into the training manager, the reducer is told to show the detail
 * page, hide the category view and take its title from the parsed entry.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ReduxStyleStatus;
using Utils;

public class WorkoutCatItem : MonoBehaviour, IPointerClickHandler
{
    public Text nameText;
    public Text typeText;

    public Text diffText;
    public Image img;
    public Image tagImg;

    public Text tagTxt;

    /// <summary>
    /// Stored by SetContent for OnPointerClick and null until SetContent has run.
    /// </summary>
    PreWorkout preWorkout;
    public void SetContent(PreWorkout pw)
    {
        preWorkout = pw;
        nameText.text = pw.classname;
        typeText.text = pw.type;
        // Each of the three known tag strings picks a badge colour and a text colour. Any other
        // tag leaves whatever colours the card already had, which may come from an earlier course.
        if (pw.tag == "精品")
        {
            tagImg.color = Util.ColorFromString("#FFD836");
            tagTxt.color = Util.ColorFromString("#222222");
        }
        else if (pw.tag == "免费")
        {
            tagImg.color = Util.ColorFromString("#13BD5C");
            tagTxt.color = Util.ColorFromString("#FFFFFF");
        }
        else if (pw.tag == "已购")
        {
            tagImg.color = Util.ColorFromString("#4483FF");
            tagTxt.color = Util.ColorFromString("#FFFFFF");
        }
        tagTxt.text = pw.tag;
        // A null tag hides the badge by zeroing only its alpha. The RGB is kept, so a later
        // non-null tag restores full opacity over the same colour.
        if(pw.tag == null){
            tagImg.color = new Color(tagImg.color.r, tagImg.color.g, tagImg.color.b, 0f);
        }else{
            tagImg.color = new Color(tagImg.color.r, tagImg.color.g, tagImg.color.b, 1f);
        }
        if (pw.preOutSprite == null)
        {
            // The completion callback stores the downloaded sprite on the course object, so the
            // next SetContent for it takes the else branch and skips the download.
            StartCoroutine(Util.DownloadImage(pw.thumb, img, () =>
            {
                pw.preOutSprite = img.sprite;
            }));
        }
        else
        {
            img.sprite = pw.preOutSprite;
        }
        diffText.text = Util.GetDifficulty(pw.difficulty);
    }

    public void OnPointerClick(PointerEventData dt)
    {
        GameController.manager.loadingUI.ShowWithText("");
        string url = RequestUrl.getWorkoutDetailUrl;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + url + preWorkout.classid, GameController.manager.serverToken, (LitJson.JsonData data) =>
        {
            Debug.Log(data.ToJson());
            GameController.manager.loadingUI.Hide();
            // The id comes from the response rather than from preWorkout. The preWorkoutDict
            // lookup below needs ParseRidingWorkoutList to have added that key.
            long id = (long)data["classid"];
            GameController.manager.trainingMan.ParseRidingWorkoutList(data);

            GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetDetailPageStatus(true, id);
            GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetCatStatus(false);
            GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetTitleText(GameController.manager.trainingMan.preWorkoutDict[id].classname);
        }, (long code) =>
        {
            // On failure only the overlay is hidden, and the page state is left unchanged.
            GameController.manager.loadingUI.Hide();
        }));
    }
}
