/*
 * A clickable answer row: it shows its text and, when pressed, moves the question UI on by the
 * row's one-based position among its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerItem : MonoBehaviour
{

    public Text answerText;
    public Button itemButton;

    // Use this for initialization
    void Start()
    {
        itemButton.onClick.AddListener(() =>
        {
            var index = transform.GetSiblingIndex();
            IndexPageCtrl.Instance.indexUI.questionUI.EnterNextQuestion(index + 1);
        });
    }

    public void SetContent(string value)
    {
        answerText.text = value;
    }

}
