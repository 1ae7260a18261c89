using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label for names that may be too long for their box: a text longer than maxChars slides
/// along (marquee), one character every stepSeconds, with a gap before it starts over.
/// </summary>
public class SlideText : MonoBehaviour
{
    public Text text;
    public int maxChars = 12;
    public float stepSeconds = 0.3f;

    private const string Gap = "    ";
    private string content = "";
    private int offset;
    private float timer;

    public string Text
    {
        get { return content; }
        set
        {
            content = value ?? "";
            offset = 0;
            timer = 0;
            Show();
        }
    }

    public Color Color
    {
        get { return text.color; }
        set { text.color = value; }
    }

    void Update()
    {
        if (content.Length <= maxChars)
            return;
        timer += Time.deltaTime;
        if (timer < stepSeconds)
            return;
        timer = 0;
        offset = (offset + 1) % (content.Length + Gap.Length);
        Show();
    }

    void Show()
    {
        if (content.Length <= maxChars)
        {
            text.text = content;
            return;
        }
        string loop = content + Gap + content;
        text.text = loop.Substring(offset, maxChars);
    }
}
