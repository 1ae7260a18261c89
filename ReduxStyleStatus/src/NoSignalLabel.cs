/*
 * Each time the label is enabled, it shows noSigEn when I18N's current language is "en" and
 * noSigzh for any other language.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoSignalLabel : MonoBehaviour {
    public Sprite noSigEn;
    public Sprite noSigzh;

    public Image image;

    private void OnEnable()
    {
        if (I18N.manager.currentLang == "en")
        {
            this.image.sprite = noSigEn;
        }
        else
        {
            this.image.sprite = noSigzh;
        }
    }
    void OnDisable()
    {

    }
}
