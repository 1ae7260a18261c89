/*
 * Shows one route card in the exercise list. SetContent stores the SelfExerInfo, shows its name
 * and formats the distance and elevation strings that SelfExerciseUI copies into its detail panel.
 * A click makes the card the shared selectedExerItem, and every frame the outline shows only on
 * that card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class SelfExerItem : MonoBehaviour, IPointerClickHandler
{
    public Image exerItemBg;
    public Text exerItemName;
    public Text exerItemDis;
    public Text exerItemEleva;
    public GameObject[] starPrefab;
    public SelfExerInfo info;
    public GameObject outline;
    public string exerName, exerDis, exerEleva;
    #region IPointerClickHandler 实现
    public void OnPointerClick(PointerEventData eventData)
    {
        SelfExerciseUI.selectedExerItem = this;
    }
    #endregion

    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
        outline.SetActiveFast(SelfExerciseUI.selectedExerItem == this);
    }
    public void SetContent(SelfExerInfo _info) {
        info = _info;
        exerName = info.name;
        exerItemName.text = info.name;
        exerDis = string.Format(I18N.manager.GetText("BLS_920"), (info.distance / 1000f).ToString("0.0"));
        // From 1000 up, the elevation is divided by 1000 and shown with BLS_921, so 1250 becomes
        // "1.3". Below that it uses BLS_922 unchanged.
        if (info.elevation >= 1000) {
            exerEleva = string.Format(I18N.manager.GetText("BLS_921"), (info.elevation / 1000f).ToString("0.0"));
        }
        else {
            exerEleva = string.Format(I18N.manager.GetText("BLS_922"), info.elevation.ToString("0.0"));
        }
        
        for (int i = 0; i < starPrefab.Length; i++)
        {
            // Turns on the first difficulty stars, so difficulty 3 with five stars shows indices 0
            // to 2.
            starPrefab[i].SetActive(i < info.difficulty);
        }
    }



} //SelfExerItem
