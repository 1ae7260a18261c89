/*
 * Lists nearby riders who share the local rider's symbol, leaving out coaches and narrators, so
 * one of them can be given team-workout voice permission. OnEnable rebuilds the list each time the
 * panel opens. Update keeps the connect button enabled only while a selected item exists. Connect
 * sends the selected id and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MicrophoneUI : MonoBehaviour
{
    public GameObject microphoneObjUI;
    public Button microphoneUICloseBtn;
    public Button connectMicBtn;
    public MicrophoneItem microphoneItem;
    public Transform microphoneitemContent;

    List<MicrophoneItem> allMicitem = new List<MicrophoneItem>();

    /// <summary>
    /// This field is static so each MicrophoneItem can set it on click and compare against it to
    /// draw its highlight.
    /// </summary>
    public static MicrophoneItem selectedItem;
    bool isSelect = false;

    void Start()
    {
        microphoneUICloseBtn.onClick.AddListener(() =>
        {
            microphoneObjUI.SetActive(false);
        });

        connectMicBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendTeamworkoutVoicePermission(selectedItem.id);

            gameObject.SetActive(false);
        });
    }

    private void OnEnable()
    {
        allMicitem.Clear();
        Utils.Util.DeleteChildren(microphoneitemContent);

        for (int i = 0; i < BikeManager.manager.nearByDatas.positions.Count; i++)
        {
            // Riders are skipped until the nearby UI knows the local symbol, so an early enable
            // can produce an empty list.
            if (GameUIControl.instance.nearByUI.selfSymbolInited && BikeManager.manager.nearByDatas.positions[i].symbol == GameUIControl.instance.nearByUI.selfSymbol
                && !GameController.manager.eventManager.IsCoachPlayer(BikeManager.manager.nearByDatas.positions[i].id)
                && !GameController.manager.eventManager.IsNarraterPlayer(BikeManager.manager.nearByDatas.positions[i].id))
            {
                MicrophoneItem micItem = Instantiate(microphoneItem);
                micItem.SetContent(BikeManager.manager.nearByDatas.positions[i].id);
                micItem.transform.SetParent(microphoneitemContent, false);
                allMicitem.Add(micItem);
            }
        }
    }

    void Update()
    {
        // isSelect only records that the button was last disabled, so interactable changes when
        // the selection appears or disappears rather than every frame.
        if (!isSelect && selectedItem == null)
        {
            isSelect = true;
            connectMicBtn.interactable = false;
        }

        if (isSelect && selectedItem != null)
        {
            isSelect = false;
            connectMicBtn.interactable = true;
        }
    }
}
