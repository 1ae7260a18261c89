/*
 * Shows imgs[0] for Chinese (zh-cn or zh-tw) and imgs[1] for any other I18N language, checking
 * every frame but swapping only when the language string changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageTranslationSwitch : MonoBehaviour
{
    public Sprite[] imgs;
    public string currentLang;

    public Image img;

    // Use this for initialization
    void Start()
    {
        img = GetComponent<Image>();
        // imgs[0] stays shown until the first Update compares the languages.
        img.sprite = imgs[0];
    }

    // Update is called once per frame
    void Update()
    {
        if (I18N.manager.currentLang != currentLang)
        {
            currentLang = I18N.manager.currentLang;
            if (currentLang == "zh-cn" || currentLang == "zh-tw")
            {
                img.sprite = imgs[0];
            }
            else
            {
                img.sprite = imgs[1];
            }
        }
    }
}
