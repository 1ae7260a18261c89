/*
 * Sets a result row's text and, unless size is the default of -1, its font size.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoadResultItem : MonoBehaviour
{
    public Text resultText;


    public void SetContent(string text, int size = -1)
    {
        resultText.text = text;
        if (size != -1)
        {
            resultText.fontSize = size;
        }
    }
}
