/*
 * Shows one of several localized choice names with left and right buttons and a row of indicator
 * images, one per name. A button click either fires the disable callback, when the neighbouring
 * index was registered through DisableChoice, or assigns Idx. The Idx setter clamps the value and
 * marks the state dirty. The next Update then repaints the indicators, name text and button
 * interactivity, and reports the index through valueChanged. Start must run before Update, because
 * it builds the translated names and the indicator images that Update reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using DG.Tweening;

/// <summary>
/// 先择框
/// </summary>
public class ChoiceGroup : MonoBehaviour
{
    public Button leftChoiceBtn;
    public Button rightChoiceBtn;
    public Text nameText;
    public Transform sliderParentTrans;
    public Image sliderImg;
    public Color choiceColor;
    public Color normalColor;
    public string[] choiceNames;
    /// <summary>
    /// Filled in Start with one copy of sliderImg per translated name, so its length matches
    /// choiceNamesValue.
    /// </summary>
    private Image[] sliderImages;

    public delegate void OnSelectDisable();

    /// <summary>
    /// Set by Start and by a changed Idx, then cleared by Update after one repaint, so several
    /// changes within one frame produce a single valueChanged call.
    /// </summary>
    private bool isDirty;
    private int idx;

    public int Idx
    {
        get
        {
            return idx;
        }
        set
        {
            InitChoiceNames();
            nameText.text = choiceNamesValue[idx];
            // Out-of-range values are pinned to the ends: with three names, 5 becomes 2 and -1
            // becomes 0; a clamped value equal to the current index changes nothing.
            value = Mathf.Clamp(value, 0, choiceNamesValue.Length - 1);
            if (value == idx)
            {
                return;
            }
            idx = value;
            isDirty = true;
        }
    }
    /// <summary>
    /// Indices the buttons refuse to step onto; duplicates are accepted and only tested with
    /// Contains.
    /// </summary>
    List<int> disabledIdx = new List<int>();

    public Util.IntParamFunction valueChanged;

    string[] choiceNamesValue;
    /// <summary>
    /// Only the callback from the latest DisableChoice call is kept, and it serves every disabled
    /// index.
    /// </summary>
    private ChoiceGroup.OnSelectDisable onSelectDisable;

    /// <summary>
    /// 禁用
    /// </summary>
    public void DisableChoice(int idx, OnSelectDisable onSelectDisable)
    {
        this.disabledIdx.Add(idx);
        this.onSelectDisable = onSelectDisable;
    }

    // Start is called before the first frame update
    void Start()
    {
        InitChoiceNames();
        this.leftChoiceBtn.onClick.AddListener(() =>
        {
            if (disabledIdx.Contains(this.idx - 1))
            {
                this.onSelectDisable?.Invoke();
                return;
            }
            this.Idx = this.idx - 1;
        });
        this.rightChoiceBtn.onClick.AddListener(() =>
        {
            if (disabledIdx.Contains(this.idx + 1))
            {
                this.onSelectDisable?.Invoke();
                return;
            }
            this.Idx = this.idx + 1;
        });
        sliderImages = new Image[choiceNamesValue.Length];
        for(int i = 0; i < choiceNamesValue.Length;i++)
        {
            var img = Instantiate(sliderImg,sliderParentTrans,false);
            img.gameObject.SetActive(true);
            sliderImages[i] = img;
        }
        this.isDirty = true;
    }

    public void InitChoiceNames()
    {
        // Rebuilt from scratch on every call, so each Idx assignment re-reads all translations.
        this.choiceNamesValue = new string[this.choiceNames.Length];
        for(int i = 0;i < choiceNames.Length;i++)
        {
            choiceNamesValue[i] = I18N.manager.GetText(choiceNames[i]);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (this.isDirty)
        {
            this.isDirty = false;
            for(int i = 0;i < sliderImages.Length;i++)
            {
                this.sliderImages[i].color = this.normalColor;
            }
            this.nameText.text = choiceNamesValue[this.idx];
            this.sliderImages[idx].color = this.choiceColor;
            // Buttons are made non-interactable at either end of the list, so a click cannot step
            // past the first or last name.
            this.leftChoiceBtn.interactable = this.idx != 0;
            this.rightChoiceBtn.interactable = this.idx != choiceNamesValue.Length - 1;
            valueChanged.Invoke(idx);
        }
    }
}
