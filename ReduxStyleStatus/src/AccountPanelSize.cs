/*
 * Resizes the account scroll panel every frame to fit the number of active AccountItem objects
 * under content, keeping its width and capping the height at five items.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountPanelSize : MonoBehaviour
{
    public GameObject content;
    public ScrollRect accountPanel;
    void Update()
    {
        int count = content.GetComponentsInChildren<AccountItem>().Length;
        float sizeDetaX = accountPanel.gameObject.GetComponent<RectTransform>().sizeDelta.x;
        // Height is 40 per item plus 6: three items give 126, six or more stay at 206, and no
        // items collapse the panel to 0.
        if (count > 5)
        {
            accountPanel.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDetaX, 40 * 5 + 6);

        }
        else if(count > 0)
        {
            accountPanel.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDetaX, 40 * count + 6);
        }
        else
        {
            accountPanel.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDetaX, 0);
        }
    }
}
