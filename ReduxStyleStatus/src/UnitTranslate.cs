/*
 * At start, replaces each occurrence of unitKey in the attached Text with the unit string that
 * Util.GetUnit returns for the chosen language.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnitTranslate : MonoBehaviour {
    Text unitText;
    public string unitKey;

    public bool isEnglish;

    void Start() {
        unitText = GetComponent<Text>();
        unitText.text = unitText.text.Replace(unitKey, Util.GetUnit(unitKey, isEnglish));
    }
}
