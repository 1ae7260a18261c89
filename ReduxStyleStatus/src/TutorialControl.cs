/*
 * Runs a step-by-step on-screen tutorial as a persistent singleton overlay.
 * ShowTutorialStep(TutorialID) first resets the overlay, then sets up a dialog with localized
 * text, up to two NGButtons, an optional circular or rectangular highlight on a mask image, and
 * animated guide buttons placed over flag objects. Steps only move forward through callbacks:
 * dialog and guide clicks call ShowTutorialStep with the next id, and three coroutines started by
 * name poll scene objects so the tutorial can jump ahead when the user acts inside the highlighted
 * UI. Guide clicks also invoke the app's own buttons, so the app keeps pace with the tutorial.
 * Progress is reported through NetworkController.manager.PublishTutorialStatus, and the tutorial
 * ends by deactivating its own GameObject, whose OnDisable clears
 * GameController.manager.inTutorialMode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector wiring must match the indices used in ShowTutorialStep: flagGoList needs entries 0 to
/// 4, dialogFlagList needs entries 0 to 3, and introSps needs entries 0 to 24, or the matching step
/// throws an index error when shown.
/// </summary>
public class TutorialControl : MonoBehaviour {

    //Step Dialog
    public Image BgImage;
    /// <summary>
    /// Receives one I18N lookup per step, keyed by a "TutorialStepN" name. Some keys are reused,
    /// for example TutorialStep7 in both DeviceSuccess and ANTIntroPage3.
    /// </summary>
    public Text desText;
    /// <summary>
    /// Only SetButtonState changes these. A step that does not call it for one of the buttons
    /// leaves that button as the previous step left it: visible or hidden, with the same label and
    /// the same click handler.
    /// </summary>
    public NGButton leftBtn, rightBtn;

    //Highlight
    public Image maskImage;
    /// <summary>
    /// Shared materials assigned to maskImage. The circle takes _Center and _Radius; the rectangle
    /// takes _Center, _Width and _Height. Because maskImage.material returns the assigned object,
    /// the SetVector and SetFloat calls in the steps write straight into these two materials.
    /// </summary>
    public Material circleMat, rectMat;

    //Guide
    public Button guideLeftButton, guideRightButton;

    //Flag Object
    public GameObject typeIcons;
    /// <summary>
    /// App buttons that get nextTypeAction during ClickDeviceType. Pressing any of them moves the
    /// tutorial to ClickDeviceItem until the action is removed again.
    /// </summary>
    public List<Button> deviceBtns;
    /// <summary>
    /// deviceItemIcon is turned on and off by showDeviceItemIcon while items exist. speedTypeIcons
    /// is shown only in ClickSpeedDeviceType.
    /// </summary>
    public GameObject deviceItemIcon, speedTypeIcons;
    /// <summary>
    /// nextTypeAction holds the delegate attached to deviceBtns. It is kept in a field so the same
    /// delegate can later be passed to RemoveListener.
    /// </summary>
    private UnityEngine.Events.UnityAction nextTypeAction, nextItemAction;
    /// <summary>
    /// Polled every frame by two coroutines: one counts DeviceItem components under it, the other
    /// waits for it to leave the active hierarchy.
    /// </summary>
    public Transform deviceItemParent;
    /// <summary>
    /// Its starting Y position is cached in Start, and every step snaps the dialog back to that Y
    /// before any repositioning.
    /// </summary>
    public GameObject dialog;

    /// <summary>
    /// Invoked from code by the ClickDeviceBack guide, so the user's tap on the guide also presses
    /// the real back button.
    /// </summary>
    public Button deviceBackBtn;

    public Image IntroImage;
    /// <summary>
    /// Indexed by the intro steps: ANT pages use 0 to 2 (page 4 reuses 2), circle pages 3 to 7,
    /// free riding pages 8 to 13, road pages 14 to 17 and workout pages 18 to 24.
    /// </summary>
    public Sprite[] introSps;

    /// <summary>
    /// Hidden from code when the user picks NoDevice in ClickDeviceItem.
    /// </summary>
    public GameObject deviceItemPanel;


    /// <summary>
    /// Switched on at the start of every step. Steps that move the dialog onto a dialogFlagList
    /// anchor switch it off again.
    /// </summary>
    public GameObject dialogBg;

    /// <summary>
    /// Each animator gets its "isRight" bool set to match the side of its guide: false on the left
    /// guide, true on the right guide.
    /// </summary>
    public Animator leftGuideAnim, rightGuideAnim;

    //Level Speed Back
    public Button levelBackButton;
    /// <summary>
    /// Watched by showSpeedDeviceItemIcon. When it becomes active in the hierarchy, the tutorial
    /// switches to ClickSpeedDeviceType, which later presses levelBackButton to leave that view.
    /// </summary>
    public GameObject speedLevelGo;

    /// <summary>
    /// World-space Y of the dialog, captured once in Start. It is the resting height that
    /// ShowTutorialStep restores each time.
    /// </summary>
    private float normalY;

    [Header("Link Btn")]
    public DeviceStatusComponent deviceBtn;
    /// <summary>
    /// App buttons pressed from code by the guide listeners, in the order ClickFTP, ClickFTPClose,
    /// ClickFreeRiding.
    /// </summary>
    public Button FTPCloseBtn, FreeRidingBtn, FTPButton;

    //Highlight Flag
    public Image deviceBackImg;
    /// <summary>
    /// World-space anchors for the circle highlight and for the guide button. Index 0 is the device
    /// button, 1 the device back button, and 2 to 4 the FTP, FTP close and free riding targets.
    /// </summary>
    public List<GameObject> flagGoList;
    /// <summary>
    /// Alternative dialog positions. Steps copy an entry's full position (not only Y) into
    /// dialog.transform.position.
    /// </summary>
    public List<GameObject> dialogFlagList;


    private bool isFirst = true;

    /// <summary>
    /// Set by the first instance to wake. Later instances destroy themselves, so this keeps
    /// pointing at the surviving object across scene loads.
    /// </summary>
    public static TutorialControl instance;

    /// <summary>
    /// Singleton setup: the first instance keeps itself alive across scene loads with
    /// DontDestroyOnLoad, and any other instance destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    // Use this for initialization
    void Start () {
        // Runs once per object, after the first OnEnable. Positions set later by steps never
        // overwrite this cached value.
        normalY = dialog.transform.position.y;
	}

    /// <summary>
    /// Runs on each activation, including when the tutorial is re-opened after a step deactivated
    /// it. It zeroes both highlight sizes, hides the type icons and guides, and drops the stored
    /// delegates, so nothing from a previous run stays visible.
    /// </summary>
    void OnEnable()
    {
        circleMat.SetFloat("_Radius", 0f);
        rectMat.SetFloat("_Width", 0f);
        rectMat.SetFloat("_Height", 0f);

        typeIcons.SetActive(false);
        guideLeftButton.gameObject.SetActive(false);
        guideRightButton.gameObject.SetActive(false);
        nextItemAction = null;
        nextTypeAction = null;
    }

    void OnDisable()
    {
        // Every exit path deactivates this GameObject, so this is the one place tutorial mode is
        // switched off; ShowTutorialStep switches it on.
        GameController.manager.inTutorialMode = false;
    }

    /// <summary>
    /// Builds the whole overlay for one step. It sets inTutorialMode, shows the background, resets
    /// highlights and overlays, restores the dialog height, then lets the switch case configure
    /// buttons, highlight, guides and text. Callers include the button and guide callbacks below,
    /// the polling coroutines, and any outside code that starts a tutorial or one of the paged
    /// intros.
    /// </summary>
    public void ShowTutorialStep(TutorialID id)
    {
        //Show BG
        GameController.manager.inTutorialMode = true;
        BgImage.enabled = true;

        //Reset
        circleMat.SetFloat("_Radius", 0f);
        // Together with the radius reset just above, this zeroes both materials, so a step that
        // sets no highlight does not keep the previous step's circle or rectangle, whichever
        // material maskImage still holds.
        rectMat.SetFloat("_Width", 0f);
        rectMat.SetFloat("_Height", 0f);

        // All step-specific overlays are hidden here; each case turns back on only what it needs.
        typeIcons.SetActive(false);
        speedTypeIcons.SetActive(false);
        deviceItemIcon.SetActive(false);
        IntroImage.gameObject.SetActive(false);

        guideLeftButton.gameObject.SetActive(false);
        guideRightButton.gameObject.SetActive(false);

        // Restores the default dialog layout. Cases that hide dialogBg or move the dialog to a
        // dialogFlagList anchor override it afterwards in the same call.
        dialogBg.gameObject.SetActive(true);
        dialog.gameObject.SetActive(true);
        // Assigning a Vector2 to a Transform position converts it to a Vector3 with z set to 0, so
        // only x is kept from the current position.
        dialog.transform.position = new Vector2(dialog.transform.position.x, normalY);

        //Set Dialog
        switch (id)
        {
            // Entry step: it publishes status 10 as soon as it is shown. StartTutorial leads to
            // Start and Skip leads to Cancel.
            case TutorialID.Enquire:
                SetButtonState(leftBtn, true, I18N.manager.GetText("StartTutorial"), () =>
                {
                    ShowTutorialStep(TutorialID.Start);
                }, true);
                SetButtonState(rightBtn, true, I18N.manager.GetText("Skip"), () =>
                {
                    ShowTutorialStep(TutorialID.Cancel);
                }, false);

                desText.text = I18N.manager.GetText("TutorialStep1");

                NetworkController.manager.PublishTutorialStatus(10);

                break;
            // Skip confirmation. OK publishes 50 and deactivates the object, which ends tutorial
            // mode through OnDisable.
            case TutorialID.Cancel:
                SetButtonState(leftBtn, false, string.Empty);

                SetButtonState(rightBtn, true, I18N.manager.GetText("OK"), () =>
                {
                    NetworkController.manager.PublishTutorialStatus(50);
                    this.gameObject.SetActive(false);
                }, true);

                desText.text = I18N.manager.GetText("TutorialStep16");

                break;
            // NextStep builds ClickANT first and only then publishes 20.
            case TutorialID.Start:
                SetButtonState(leftBtn, false, string.Empty);

                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ClickANT);
                    NetworkController.manager.PublishTutorialStatus(20);
                }, true);

                desText.text = I18N.manager.GetText("TutorialStep2");

                break;
            // Both dialog buttons are hidden, so the only way forward is the left guide placed
            // over flagGoList[0].
            case TutorialID.ClickANT:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, false, string.Empty);

                guideLeftButton.gameObject.SetActive(true);
                leftGuideAnim.SetBool("isRight", false);
                guideLeftButton.onClick.RemoveAllListeners();

                // Circle highlight with radius 35, centered on the world x and y of flag 0. The
                // guide button is moved to the same point, so it sits over the highlighted
                // control.
                maskImage.material = circleMat;
                Debug.Log(deviceBtn.transform.position);
                maskImage.material.SetVector("_Center", new Vector4(flagGoList[0].transform.position.x, flagGoList[0].transform.position.y, 0, 0));
                maskImage.material.SetFloat("_Radius", 35);

                guideLeftButton.transform.position = new Vector2(flagGoList[0].transform.position.x, flagGoList[0].transform.position.y);

                // Listeners are cleared just above before this one is added, so revisiting the
                // step never stacks handlers on the guide.
                guideLeftButton.onClick.AddListener(() =>
                {
                    deviceBtn.ClickSelf();
                    guideLeftButton.gameObject.SetActive(false);
                    // The device state is read right after deviceBtn.ClickSelf(), and it decides
                    // which step comes next: ANTWork when a device is available, ANTNotWork
                    // otherwise.
                    if (BLEBridge.deviceMan.DeviceAvailable)
                    {
                        ShowTutorialStep(TutorialID.ANTWork);
                    }
                    else
                    {
                        ShowTutorialStep(TutorialID.ANTNotWork);
                    }
                });

                desText.text = I18N.manager.GetText("TutorialStep3");

                break;
            // Confirmation step that leads on to ClickDeviceType.
            case TutorialID.ANTWork:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ClickDeviceType);
                }, true);
                desText.text = I18N.manager.GetText("TutorialStep4");
                break;
            // leftBtn is not set here. Every path into this step (ANTWork, ClickSpeedDeviceType)
            // has already hidden it.
            case TutorialID.ClickDeviceType:
                SetButtonState(rightBtn, true, I18N.manager.GetText("NoDevice"), () =>
                {
                    ShowTutorialStep(TutorialID.ANTIntroPage1);
                }, false);

                // Rectangle highlight 1600 by 500 centered at (0, 0), with the type icons shown
                // over it.
                maskImage.material = rectMat;
                maskImage.material.SetVector("_Center", new Vector4(0, 0, 0, 0));
                maskImage.material.SetFloat("_Width", 1600);
                maskImage.material.SetFloat("_Height", 500);

                typeIcons.SetActive(true);
                desText.text = I18N.manager.GetText("TutorialStep5");

                // nextTypeAction is reassigned each time this step is shown, and the matching
                // listener is removed before it is added again. OnEnable and the FreeRidingIntro
                // exit are the places that clear or detach it.
                nextTypeAction = () =>
                {
                    ShowTutorialStep(TutorialID.ClickDeviceItem);
                };

                deviceBtns.ForEach(obj => { obj.onClick.RemoveListener(nextTypeAction); obj.onClick.AddListener(nextTypeAction); });
                break;
            // Starts three polling coroutines by name: the item-icon toggle, the speed-level
            // watcher, and the item-panel watcher started a few lines below. Starting them by name
            // is what lets StopCoroutine with the same string end them.
            case TutorialID.ClickDeviceItem:
                StartCoroutine("showDeviceItemIcon");
                StartCoroutine("showSpeedDeviceItemIcon");
                SetButtonState(rightBtn, true, I18N.manager.GetText("NoDevice"), () =>
                {
                    // Before leaving for the ANT intro, it hides the item panel and stops the
                    // panel watcher and the icon poller, so they cannot switch the step on their
                    // own afterwards.
                    deviceItemPanel.SetActive(false);
                    StopCoroutine("HideItemContent");
                    StopCoroutine("showDeviceItemIcon");
                    ShowTutorialStep(TutorialID.ANTIntroPage2);
                }, false);

                maskImage.material = rectMat;
                maskImage.material.SetVector("_Center", new Vector4(0, 0, 0, 0));
                maskImage.material.SetFloat("_Width", 1600);
                maskImage.material.SetFloat("_Height", 500);

                // showDeviceItemIcon ran its first check synchronously when it was started above.
                // This line turns the icon on regardless, and the poller corrects it on its next
                // pass if no DeviceItem exists.
                deviceItemIcon.SetActive(true);
                // When the item panel disappears from the hierarchy, this watcher jumps to
                // DeviceSuccess.
                StartCoroutine("HideItemContent");
                desText.text = I18N.manager.GetText("TutorialStep6");
                break;
            // Reached when showSpeedDeviceItemIcon sees speedLevelGo become active.
            case TutorialID.ClickSpeedDeviceType:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    // Presses the app's level back button first, so the speed level view is closed
                    // before the type selection step is rebuilt.
                    levelBackButton.onClick.Invoke();
                    ShowTutorialStep(TutorialID.ClickDeviceType);
                }, true);

                maskImage.material = rectMat;
                maskImage.material.SetVector("_Center", new Vector4(0, 0, 0, 0));
                maskImage.material.SetFloat("_Width", 1600);
                maskImage.material.SetFloat("_Height", 500);

                speedTypeIcons.SetActive(true);
                desText.text = I18N.manager.GetText("TutorialStep41");
                break;
            // Only rightBtn is set. The dialog sits at normalY again because this step does not
            // reposition it.
            case TutorialID.DeviceSuccess:
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.BuyDevice);
                }, true);
                desText.text = I18N.manager.GetText("TutorialStep7");
                break;
            // Hides the background and moves the dialog to dialogFlagList[1], leaving the app
            // visible behind it.
            case TutorialID.BuyDevice:

                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ClickDeviceBack);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[1].transform.position;
                desText.text = I18N.manager.GetText("TutorialStep8");
                break;
            // Right guide over flagGoList[1] with a radius 35 circle. Its click runs the real back
            // button before building the next step.
            case TutorialID.ClickDeviceBack:

                SetButtonState(rightBtn, false, string.Empty);

                guideRightButton.gameObject.SetActive(true);
                rightGuideAnim.SetBool("isRight", true);
                guideRightButton.onClick.RemoveAllListeners();

                maskImage.material = circleMat;
                maskImage.material.SetVector("_Center", new Vector4(flagGoList[1].transform.position.x, flagGoList[1].transform.position.y, 0, 0));
                maskImage.material.SetFloat("_Radius", 35);
                guideRightButton.transform.position = new Vector2(flagGoList[1].transform.position.x, flagGoList[1].transform.position.y);

                guideRightButton.onClick.AddListener(() =>
                {
                    // The order is back button, hide guide, build ClickFTP, then publish 30.
                    deviceBackBtn.onClick.Invoke();
                    guideRightButton.gameObject.SetActive(false);
                    ShowTutorialStep(TutorialID.ClickFTP);
                    NetworkController.manager.PublishTutorialStatus(30);
                });

                desText.text = I18N.manager.GetText("TutorialStep9");

                break;
            // Same guide pattern as ClickANT, but with flag 2 and a larger radius of 45.
            case TutorialID.ClickFTP:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, false, string.Empty);

                guideLeftButton.gameObject.SetActive(true);
                leftGuideAnim.SetBool("isRight", false);
                guideLeftButton.onClick.RemoveAllListeners();

                maskImage.material = circleMat;
                maskImage.material.SetVector("_Center", new Vector4(flagGoList[2].transform.position.x, flagGoList[2].transform.position.y, 0, 0));
                maskImage.material.SetFloat("_Radius", 45);
                guideLeftButton.transform.position = new Vector2(flagGoList[2].transform.position.x, flagGoList[2].transform.position.y);
                guideLeftButton.onClick.AddListener(() =>
                {
                    FTPButton.onClick.Invoke();
                    guideLeftButton.gameObject.SetActive(false);
                    ShowTutorialStep(TutorialID.ClickFTPClose);
                });

                desText.text = I18N.manager.GetText("TutorialStep10");
                break;
            // Right guide on flag 3. It closes the FTP view through FTPCloseBtn, moves to
            // ClickFreeRiding and publishes 40.
            case TutorialID.ClickFTPClose:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, false, string.Empty);

                guideRightButton.gameObject.SetActive(true);
                rightGuideAnim.SetBool("isRight", true);
                guideRightButton.onClick.RemoveAllListeners();

                maskImage.material = circleMat;
                maskImage.material.SetVector("_Center", new Vector4(flagGoList[3].transform.position.x, flagGoList[3].transform.position.y, 0, 0));
                maskImage.material.SetFloat("_Radius", 45);
                guideRightButton.transform.position = new Vector2(flagGoList[3].transform.position.x, flagGoList[3].transform.position.y);
                guideRightButton.onClick.AddListener(() =>
                {
                    FTPCloseBtn.onClick.Invoke();
                    guideRightButton.gameObject.SetActive(false);
                    ShowTutorialStep(TutorialID.ClickFreeRiding);
                    NetworkController.manager.PublishTutorialStatus(40);
                });

                desText.text = I18N.manager.GetText("TutorialStep11");
                break;
            // Right guide on flag 4. It opens free riding through FreeRidingBtn and shows its
            // intro step.
            case TutorialID.ClickFreeRiding:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, false, string.Empty);

                guideRightButton.gameObject.SetActive(true);
                rightGuideAnim.SetBool("isRight", true);
                guideRightButton.onClick.RemoveAllListeners();

                maskImage.material = circleMat;
                maskImage.material.SetVector("_Center", new Vector4(flagGoList[4].transform.position.x, flagGoList[4].transform.position.y, 0, 0));
                maskImage.material.SetFloat("_Radius", 45);
                guideRightButton.transform.position = new Vector2(flagGoList[4].transform.position.x, flagGoList[4].transform.position.y);
                guideRightButton.onClick.AddListener(() =>
                {
                    FreeRidingBtn.onClick.Invoke();
                    guideRightButton.gameObject.SetActive(false);
                    ShowTutorialStep(TutorialID.FreeRidingIntro);
                });

                desText.text = I18N.manager.GetText("TutorialStep12");
                break;
            case TutorialID.FreeRidingIntro:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                 {
                     ShowTutorialStep(TutorialID.Over);
                     // Runs after Over has been built. It detaches nextTypeAction from every
                     // device button so they stop advancing the tutorial; the try/catch sits
                     // inside the per-button lambda, so a failure on one button only logs and the
                     // loop goes on to the others.
                     deviceBtns.ForEach(obj =>
                     {
                         try { obj.onClick.RemoveListener(nextTypeAction); }
                         catch { Debug.Log("remove"); }
                     });
                 }, true);
                desText.text = I18N.manager.GetText("TutorialStep13");
                break;
            // Publishes 50 when the step is displayed, not when TutorialEnd is pressed; that
            // button only deactivates the object.
            case TutorialID.Over:
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("TutorialEnd"), () =>
                {
                    this.gameObject.SetActive(false);
                }, true);
                desText.text = I18N.manager.GetText("TutorialStep14");

                NetworkController.manager.PublishTutorialStatus(50);
                break;

            //More Guide
            case TutorialID.ANTNotWork:
                // RefreshANT reads DeviceAvailable again at click time. NoANT jumps into the ANT
                // intro pages.
                SetButtonState(leftBtn, true, I18N.manager.GetText("RefreshANT"), () =>
                {
                    if (BLEBridge.deviceMan.DeviceAvailable)
                    {
                        ShowTutorialStep(TutorialID.ANTWork);
                    }
                    else
                    {
                        // Both alert callbacks (confirm and cancel) rebuild ANTNotWork, so either
                        // choice returns the user to this same step.
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NoAvailableANT"),
                            () =>
                            {
                                ShowTutorialStep(TutorialID.ANTNotWork);
                            },
                            () =>
                            {
                                ShowTutorialStep(TutorialID.ANTNotWork);
                            }, I18N.manager.GetText("OK"), I18N.manager.GetText("Cancel"));
                    }
                }, true);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NoANT"), () =>
                {
                    ShowTutorialStep(TutorialID.ANTIntroPage1);
                }, false);

                desText.text = I18N.manager.GetText("TutorialStep15");
                break;

            // First of four ANT intro pages, all with no back button.
            case TutorialID.ANTIntroPage1:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[0];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ANTIntroPage2);
                    // SetButtonState's wrapper also calls Refresh(1) after this callback returns,
                    // so rightBtn receives Refresh(1) twice, both after the next page's
                    // SetButtonState has already called Refresh(0).
                    rightBtn.Refresh(1);
                }, true);

                desText.text = I18N.manager.GetText("TutorialStep39");
                break;
            case TutorialID.ANTIntroPage2:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[1];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ANTIntroPage3);
                }, true);

                desText.text = I18N.manager.GetText("TutorialStep40");
                break;
            case TutorialID.ANTIntroPage3:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[2];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ANTIntroPage4);
                }, true);

                desText.text = I18N.manager.GetText("TutorialStep7");
                break;
            // Reuses sprite 2 and the BuyDevice layout and text, then rejoins the main path at
            // ClickDeviceBack.
            case TutorialID.ANTIntroPage4:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[2];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.ClickDeviceBack);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[1].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep8");
                break;
            // First of five circle intro pages. Each page sets one sprite from introSps and docks
            // the dialog at dialogFlagList[0] with the background hidden.
            case TutorialID.CircleIntroPage1:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[3];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage2);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep34");
                break;
            case TutorialID.CircleIntroPage2:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[4];
                // On pages after the first, LastStep on the left goes back one page and NextStep
                // on the right goes forward one page.
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage1);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage3);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep35");
                break;
            case TutorialID.CircleIntroPage3:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[5];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage2);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage4);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep36");
                break;
            case TutorialID.CircleIntroPage4:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[6];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage3);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage5);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep37");
                break;
            case TutorialID.CircleIntroPage5:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[7];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.CircleIntroPage4);
                }, false);
                // The last page swaps NextStep for Leave, which deactivates the object and so ends
                // tutorial mode.
                SetButtonState(rightBtn, true, I18N.manager.GetText("Leave"), () =>
                {
                    this.gameObject.SetActive(false);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep38");
                break;
            // Free riding intro: six pages using sprites 8 to 13. The dialog sits at
            // dialogFlagList[2] on every page except the last, which uses index 0.
            case TutorialID.FreeRidingIntroPage1:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[8];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage2);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[2].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep17");
                break;
            case TutorialID.FreeRidingIntroPage2:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[9];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage1);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage3);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[2].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep18");
                break;
            case TutorialID.FreeRidingIntroPage3:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[10];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage2);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage4);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[2].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep19");
                break;
            case TutorialID.FreeRidingIntroPage4:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[11];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage3);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage5);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[2].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep20");
                break;
            case TutorialID.FreeRidingIntroPage5:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[12];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage4);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage6);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[2].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep21");
                break;
            case TutorialID.FreeRidingIntroPage6:
                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[13];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.FreeRidingIntroPage5);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("Leave"), () =>
                {
                    this.gameObject.SetActive(false);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep22");
                break;
            // Road intro: four pages using sprites 14 to 17. The dialog sits at dialogFlagList[0],
            // except on page 3, which uses index 3.
            case TutorialID.RoadIntroPage1:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[14];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage2);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep30");
                break;
            case TutorialID.RoadIntroPage2:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[15];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage1);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage3);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep31");

                break;
            case TutorialID.RoadIntroPage3:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[16];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage2);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage4);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[3].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep32");

                break;
            case TutorialID.RoadIntroPage4:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[17];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.RoadIntroPage3);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("Leave"), () =>
                {
                    this.gameObject.SetActive(false);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep33");
                break;
            // Workout intro: seven pages using sprites 18 to 24. Pages 3 and 5 dock the dialog at
            // dialogFlagList[3]; all the others use index 0.
            case TutorialID.WorkoutIntroPage1:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[18];
                SetButtonState(leftBtn, false, string.Empty);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage2);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep23");

                break;
            case TutorialID.WorkoutIntroPage2:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[19];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage1);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage3);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep24");


                break;
            case TutorialID.WorkoutIntroPage3:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[20];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage2);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage4);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[3].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep25");

                break;
            case TutorialID.WorkoutIntroPage4:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[21];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage3);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage5);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep26");

                break;
            case TutorialID.WorkoutIntroPage5:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[22];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage4);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage6);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[3].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep27");

                break;
            case TutorialID.WorkoutIntroPage6:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[23];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage5);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("NextStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage7);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep28");

                break;
            case TutorialID.WorkoutIntroPage7:

                IntroImage.gameObject.SetActive(true);
                IntroImage.sprite = introSps[24];
                SetButtonState(leftBtn, true, I18N.manager.GetText("LastStep"), () =>
                {
                    ShowTutorialStep(TutorialID.WorkoutIntroPage6);
                }, false);
                SetButtonState(rightBtn, true, I18N.manager.GetText("Leave"), () =>
                {
                    this.gameObject.SetActive(false);
                }, true);

                dialogBg.gameObject.SetActive(false);

                dialog.transform.position = dialogFlagList[0].transform.position;

                desText.text = I18N.manager.GetText("TutorialStep29");
                break;
            // An id with no case only gets the reset above: tutorial mode on, background and
            // dialog shown, overlays hidden. The dialog buttons keep their previous state.
            default:
                break;
        }
    }

    /// <summary>
    /// Shows or hides a dialog button and wires its label, handler and color. When show is false it
    /// only deactivates the button and leaves the old text and listener in place.
    /// </summary>
    private void SetButtonState(NGButton btn, bool show, string text = "", CallBack callback = null, bool guideColor = false)
    {
        btn.gameObject.SetActive(show);
        if (show)
        {
            // Writes to the first Text component found under the button.
            btn.GetComponentInChildren<Text>().text = text;

            // Clearing the old listeners first means each button has exactly one handler per step,
            // even though it is reconfigured on every step.
            btn.onClick.RemoveAllListeners();
            // The wrapper calls callback with no null check. Every call in this file that shows a
            // button passes one.
            btn.onClick.AddListener(() =>
            {
                callback();
                btn.Refresh(1);
            });

            // The forward action of each step (NextStep, StartTutorial, RefreshANT, OK, Leave)
            // passes guideColor true and gets the hex color. Skip, NoDevice, NoANT and LastStep
            // pass false and get white.
            if (!guideColor)
            {
                btn.mainColor = Color.white;

            }
            else
            {
                btn.mainColor = Utils.Util.ColorFromString("#FFD843FF");
            }


            // Refresh(0) applies the new mainColor when the step is shown. The click wrapper calls
            // Refresh(1) instead.
            btn.Refresh(0);

        }
    }

    /// <summary>
    /// Runs without end until stopped by name. Each frame it shows deviceItemIcon while at least
    /// one DeviceItem exists under deviceItemParent and hides it otherwise, and it touches
    /// SetActive only when the state actually changes.
    /// </summary>
    IEnumerator showDeviceItemIcon()
    {
        while (true)
        {
            if (deviceItemParent.GetComponentsInChildren<DeviceItem>().Length > 0)
            {
                if (!deviceItemIcon.gameObject.activeSelf)
                {
                    deviceItemIcon.gameObject.SetActive(true);
                }
            }
            else
            {
                if (deviceItemIcon.gameObject.activeSelf)
                {
                    deviceItemIcon.gameObject.SetActive(false);
                }
            }

            // The first check runs synchronously inside StartCoroutine; later checks run at the
            // end of each frame.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Waits a frame before each check, so the first test runs only after ClickDeviceItem has
    /// finished building.
    /// </summary>
    IEnumerator HideItemContent()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            if (!deviceItemParent.gameObject.activeInHierarchy)
            {
                ShowTutorialStep(TutorialID.DeviceSuccess);
                // Stopping by name ends the loop after one transition, so DeviceSuccess is shown
                // once rather than every frame while the panel stays hidden.
                StopCoroutine("HideItemContent");

            }
        }
    }

    /// <summary>
    /// Same shape as HideItemContent, but it fires when speedLevelGo becomes active and switches to
    /// ClickSpeedDeviceType.
    /// </summary>
    IEnumerator showSpeedDeviceItemIcon()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            if (speedLevelGo.gameObject.activeInHierarchy)
            {
                ShowTutorialStep(TutorialID.ClickSpeedDeviceType);
                StopCoroutine("showSpeedDeviceItemIcon");
            }
        }
    }

    void Update()
    {


    }

    /// <summary>
    /// Parameterless callback type for SetButtonState; the lambdas in ShowTutorialStep convert to
    /// it.
    /// </summary>
    public delegate void CallBack();

    /// <summary>
    /// Detaches nextTypeAction from the device buttons when this object is destroyed, so those app
    /// buttons no longer call back into it. Each removal is wrapped in its own try/catch.
    /// </summary>
    void OnDestroy()
    {
        deviceBtns.ForEach(obj =>
        {
            try { obj.onClick.RemoveListener(nextTypeAction); }
            catch { Debug.Log("remove"); }
        });
    }
}
